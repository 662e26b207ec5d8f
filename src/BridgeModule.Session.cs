using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading;
using Telsalin;
using Telsalin.Interpreter;

/// <summary>
/// The services for events and callbacks into APL, exceptions, enumerators and sorting, and the
/// session.
/// </summary>
internal static unsafe partial class BridgeModule
{
	static BridgeModule()
	{
		ModuleSupport.ModuleUninitializer._ModuleUninitializer.AddHandler(BridgeStop);
	}

	static void BridgeStop(object sender, EventArgs e)
	{
		_BridgeStop();
	}

	// callbacks into APL

	/// <summary>
	/// The APL function a .NET delegate runs: it gets the delegate's arguments as one nested
	/// vector, and its result is converted to the delegate's result type.
	/// </summary>
	public class AplCallback
	{
		internal Workspace Ws;
		internal string Function;
		internal int Instance;
		internal Type Result;

		internal AplCallback(Workspace ws, string function, int instance)
		{
			Ws = ws;
			Function = function;
			Instance = instance;
		}

		public object Invoke(object[] args)
		{
			return CallApl(Ws, Function, Instance, args, Result);
		}
	}

	/// <summary>
	/// Calls the APL function fn for instance with the arguments as one nested vector, and gives its
	/// result as type result (nothing for void).
	/// </summary>
	internal static object CallApl(Workspace ws, string fn, int instance, object[] args, Type result)
	{
		Pocket* a = ObjectToPock(ws.Interfaces, args);
		Pocket* r = null;
		try
		{
			r = ws.Call(fn, instance, a);
			return result == typeof(void) ? null : PockToType(ws.Interfaces, r, -1, result);
		}
		finally
		{
			FreePock(a);
			FreePock(r);
		}
	}

	/// <summary>
	/// A delegate of the given type whose body calls cb.Invoke with its arguments.
	/// </summary>
	internal static Delegate CallbackDelegate(Type delegateType, AplCallback cb)
	{
		MethodInfo invoke = delegateType.GetMethod("Invoke");
		ParameterInfo[] parameters = invoke.GetParameters();
		// The callback object comes first, then the delegate's parameters.
		var ps = new Type[parameters.Length];
		var args = new Type[parameters.Length + 1];
		args[0] = typeof(AplCallback);
		for (int i = 0; i < ps.Length; i++)
		{
			ps[i] = parameters[i].ParameterType;
			args[i + 1] = ps[i];
		}
		cb.Result = invoke.ReturnType;
		var dm = new DynamicMethod("Callback", invoke.ReturnType, args, typeof(AplCallback), true);
		ILGenerator il = dm.GetILGenerator();
		il.Emit(OpCodes.Ldarg_0);
		EmitArgumentArray(il, ps);
		il.Emit(OpCodes.Call, typeof(AplCallback).GetMethod("Invoke"));
		if (invoke.ReturnType == typeof(void))
			il.Emit(OpCodes.Pop);
		else
			il.Emit(OpCodes.Unbox_Any, invoke.ReturnType);
		il.Emit(OpCodes.Ret);
		return dm.CreateDelegate(delegateType, cb);
	}

	/// <summary>
	/// Pushes an object[] of the arguments 1 to ps.Length, boxed where they are values.
	/// </summary>
	internal static void EmitArgumentArray(ILGenerator il, Type[] ps)
	{
		il.Emit(OpCodes.Ldc_I4, ps.Length);
		il.Emit(OpCodes.Newarr, typeof(object));
		for (int i = 0; i < ps.Length; i++)
		{
			il.Emit(OpCodes.Dup);
			il.Emit(OpCodes.Ldc_I4, i);
			il.Emit(OpCodes.Ldarg, i + 1);
			if (ps[i].IsValueType)
				il.Emit(OpCodes.Box, ps[i]);
			il.Emit(OpCodes.Stelem_Ref);
		}
	}

	/// <summary>
	/// Makes the APL function fn (none: no function) of the session's workspace the handler of the
	/// event name of o, in place of the one events holds for it.
	/// </summary>
	internal static int _SetEventHandlerWeak(sTelsalinInterfaces* sdyalog, Type t, object o, int idx, Hashtable h, WEAK_REFERENCE space, WEAK_REFERENCE classdef, byte* name, byte* fn)
	{
		string n = Marshal.PtrToStringAnsi((IntPtr)name), f = fn == null ? "" : Marshal.PtrToStringAnsi((IntPtr)fn);
		EventInfo e = t.GetEvent(n);
		if (e == null)
			return 0;
		if (h != null && h[n] != null)
			e.RemoveEventHandler(o, (Delegate)h[n]);
		if (h != null)
			h.Remove(n);
		if (f == "")
			return 1;
		Delegate d = CallbackDelegate(e.EventHandlerType, new AplCallback(Workspace.From(sdyalog), f, idx));
		e.AddEventHandler(o, d);
		if (h != null)
			h[n] = d;
		return 1;
	}

	/// <summary>
	/// 1 when the events table has a handler for the event name.
	/// </summary>
	internal static int _GetEventHandler(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, int idx, tagGCHANDLE* events, char* name)
	{
		var table = GetSavedObject(events) as Hashtable;
		return table != null && table[new string(name)] != null ? 1 : 0;
	}

	internal static void _RemoveAllEvents(object o, Hashtable h)
	{
		if (o == null || h == null)
			return;
		foreach (DictionaryEntry d in h)
			o.GetType().GetEvent((string)d.Key).RemoveEventHandler(o, (Delegate)d.Value);
		h.Clear();
	}

	/// <summary>
	/// Raises the event name of the object with the arguments in args, by calling the delegate
	/// that holds its handlers: 1, or 0 when it has none.
	/// </summary>
	internal static int _RaiseEvent(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, char* name, LOCALP* args)
	{
		object o = GetSavedObject(h);
		FieldInfo f = null;
		for (Type t = o.GetType(); t != null && f == null; t = t.BaseType)
			f = t.GetField(new string(name), BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
		var d = f == null ? null : f.GetValue(o) as Delegate;
		if (d == null)
			return 0;
		object[] conv;
		MethodInfo invoke = Bind(new[] { d.GetType().GetMethod("Invoke") }, Arguments(sdyalog, args), out conv);
		d.DynamicInvoke(conv);
		return 1;
	}

	/// <summary>
	/// The Invoke method of the event's delegate type (imethod) and its parameter types (iargs);
	/// args receives the parameters' names. Gives the number of parameters, or -1 for no event.
	/// </summary>
	internal static int _GetEventArgs(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, char* name, LOCALP* args, tagGCHANDLE** iargs, tagGCHANDLE** imethod)
	{
		object o = GetSavedObject(h);
		var t = o as Type;
		if (t == null)
			t = o.GetType();
		EventInfo e = t.GetEvent(new string(name));
		if (e == null)
			return -1;
		MethodInfo invoke = e.EventHandlerType.GetMethod("Invoke");
		ParameterInfo[] ps = invoke.GetParameters();
		*imethod = SaveObject(invoke);
		var types = new Type[ps.Length];
		var names = new string[ps.Length];
		for (int i = 0; i < ps.Length; i++)
		{
			types[i] = ps[i].ParameterType;
			names[i] = ps[i].Name;
		}
		*iargs = SaveObject(types);
		ObjectToPock(sdyalog, names, args);
		return ps.Length;
	}

	/// <summary>
	/// Puts into lp a delegate of type t that runs the APL function lp names.
	/// </summary>
	internal static int CreateTypedDelegate(sTelsalinInterfaces* sdyalog, tagGCHANDLE* t, LOCALP* lp, int flags)
	{
		string fn = PockToString(*(Pocket**)lp);
		ObjectToPock(sdyalog, CallbackDelegate((Type)GetSavedObject(t), new AplCallback(Workspace.From(sdyalog), fn, -1)), lp);
		return 1;
	}

	// exceptions

	internal static tagGCHANDLE* _CreateTelsalinException(int error, char* msg, char* stack, char* source, tagGCHANDLE* inner)
	{
		return SaveObject(new TelsalinException(error, msg == null ? null : new string(msg), stack == null ? null : new string(stack),
			source == null ? null : new string(source), GetSavedObject(inner) as Exception));
	}

	/// <summary>
	/// An exception from lp: a message, or the name of an exception type and a message.
	/// </summary>
	internal static tagGCHANDLE* _CreateException(LOCALP* lp)
	{
		object[] a = Arguments(null, lp);
		if (a.Length == 1)
			return SaveObject(new Exception((string)a[0]));
		Type t = _IsType(beu(null, null, 1u), (string)a[0]);
		return SaveObject(t != null && typeof(Exception).IsAssignableFrom(t) ? Activator.CreateInstance(t, a[1]) : new Exception((string)a[1]));
	}

	internal static void _DisplayException(sTelsalinInterfaces* sdyalog, Exception e, int debug)
	{
		if (e == null)
			return;
		OutputStatusString(sdyalog, 0, debug != 0 ? e.ToString() : e.GetType().FullName + ": " + e.Message, 4);
	}

	/// <summary>
	/// Writes the exception's message into cp, in elements of elsize bytes (1 or 2), at most mlen
	/// of them with the NUL; gives the length written.
	/// </summary>
	internal static int GetExceptionMessage(tagGCHANDLE* handle, char* cp, uint elsize, int mlen)
	{
		var e = GetSavedObject(handle) as Exception;
		string m = e == null ? "" : e.Message;
		if (elsize == 2)
			return CopyString(m, cp, mlen);
		int n = Math.Min(m.Length, mlen - 1);
		for (int i = 0; i < n; i++)
		{
			// The character's place in the interpreter's table, where it gave one.
			int c = m[i];
			if (UnicodeTable != null)
				c = UnicodeTable.IndexOf(m[i]);
			if (c < 0 || c > 255)
				c = '?';
			((byte*)cp)[i] = (byte)c;
		}
		((byte*)cp)[n] = 0;
		return n;
	}

	internal static void _InSysError(sTelsalinInterfaces* sdyalog, int code)
	{
		sdyalog->syserror = code;
	}

	/// <summary>
	/// Line n of the stack of the last exception, into lp: 1, or 0 past the last line.
	/// </summary>
	internal static int _GetNthStackSection(sTelsalinInterfaces* sdyalog, LOCALP* lp, int n)
	{
		string stack = "";
		if (LastException != null && LastException.StackTrace != null)
			stack = LastException.StackTrace;
		string[] lines = stack.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		if (n < 0 || n >= lines.Length)
			return 0;
		ObjectToPock(sdyalog, lines[n].Trim(), lp);
		return 1;
	}

	// enumerators, sorting and handles

	internal static tagGCHANDLE* _EnumeratorCreate(tagGCHANDLE* h)
	{
		var e = GetSavedObject(h) as IEnumerable;
		return e == null ? null : SaveObject(e.GetEnumerator());
	}

	internal static int _EnumeratorGetNext(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, LOCALP* lp)
	{
		var e = (IEnumerator)GetSavedObject(h);
		if (!e.MoveNext())
			return 0;
		ObjectToPock(sdyalog, e.Current, lp);
		return 1;
	}

	internal static int _EnumeratorGetAll(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, LOCALP* lp)
	{
		var e = (IEnumerator)GetSavedObject(h);
		var items = new List<object>();
		while (e.MoveNext())
			items.Add(e.Current);
		ObjectToPock(sdyalog, items.ToArray(), lp);
		return items.Count;
	}

	/// <summary>
	/// Sorts the handles in place, by the op_LessThan and op_GreaterThan of the objects' type,
	/// ascending with up, else descending: 1, or 0 when the type has no such operators.
	/// </summary>
	internal static int _SortRefArray(sTelsalinInterfaces* sdyalog, tagGCHANDLE** h, ulong len, int up)
	{
		var refs = new object[len];
		var handles = new IntPtr[len];
		for (ulong i = 0; i < len; i++)
		{
			refs[i] = GetSavedObject(h[i]);
			handles[i] = (IntPtr)h[i];
		}
		if (len == 0)
			return 1;
		Type t = refs[0].GetType();
		MethodInfo lt = t.GetMethod("op_LessThan", new[] { t, t }), gt = t.GetMethod("op_GreaterThan", new[] { t, t });
		if (lt == null || gt == null)
			return 0;
		var order = new object[refs.Length];
		for (int i = 0; i < order.Length; i++)
			order[i] = i;
		Array.Sort(order, new RefComparer(refs, up != 0 ? lt : gt, up != 0 ? gt : lt));
		for (int i = 0; i < order.Length; i++)
			h[i] = (tagGCHANDLE*)handles[(int)order[i]];
		return 1;
	}

	internal static int _CallDispose(sTelsalinInterfaces* sdyalog, tagGCHANDLE** h, ulong n)
	{
		int disposed = 0;
		for (ulong i = 0; i < n; i++)
		{
			var d = GetSavedObject(h[i]) as IDisposable;
			if (d != null)
			{
				d.Dispose();
				disposed++;
			}
		}
		return disposed;
	}

	/// <summary>
	/// The type names of the objects that live handles hold, into lp.
	/// </summary>
	internal static void _DumpObjectsToPocket(sTelsalinInterfaces* sdyalog, LOCALP* lp)
	{
		var names = new List<string>();
		lock (live)
		{
			foreach (IntPtr h in live)
			{
				object o = GCHandle.FromIntPtr(h).Target;
				names.Add(o == null ? "" : o.GetType().FullName);
			}
		}
		ObjectToPock(sdyalog, names.ToArray(), lp);
	}

	/// <summary>
	/// The text of the file (as its byte-order mark says, else UTF-8), of at most bytes bytes
	/// when that is positive.
	/// </summary>
	internal static Pocket* _ReadUnicodeFile(sTelsalinInterfaces* sdyalog, string file, int bytes)
	{
		byte[] b = File.ReadAllBytes(file);
		if (bytes > 0 && bytes < b.Length)
			Array.Resize(ref b, bytes);
		using (var r = new StreamReader(new MemoryStream(b), System.Text.Encoding.UTF8, true))
			return StringToPock(sdyalog, r.ReadToEnd());
	}

	// the session

	internal static uint GetBridgeInfo(BRIDGE_INFO* info)
	{
		Version v = typeof(BridgeModule).Assembly.GetName().Version;
		info->major = v.Major;
		info->minor = v.Minor;
		info->build = v.Build;
		info->revision = v.Revision;
		info->runtimeMajor = Environment.Version.Major;
		info->runtimeMinor = Environment.Version.Minor;
		return 1;
	}

	/// <summary>
	/// Writes len characters, one an int, to the session's output.
	/// </summary>
	internal static int SendOutput(sTelsalinInterfaces* sdyalog, int* sp, int len)
	{
		var s = new System.Text.StringBuilder();
		for (int i = 0; i < len; i++)
			s.Append(char.ConvertFromUtf32(sp[i]));
		Workspace ws = Workspace.From(sdyalog);
		(ws == null ? Console.Out : ws.Output).Write(s.ToString());
		return len;
	}

	/// <summary>
	/// The 256 characters of the interpreter's classic character set, in order; the 1-byte text
	/// of GetExceptionMessage is written in it.
	/// </summary>
	internal static string UnicodeTable;

	internal static int SetUnicodeTable(sTelsalinInterfaces* sdyalog, char* table)
	{
		UnicodeTable = new string(table, 0, 256);
		return 1;
	}

	internal static int _doGetVersion(sTelsalinInterfaces* sdyalog, LOCALP* lp)
	{
		ObjectToPock(sdyalog, typeof(BridgeModule).Assembly.GetName().Version.ToString(), lp);
		return 1;
	}

	/// <summary>
	/// Makes the .NET thread of an APL thread; it waits until it is aborted.
	/// </summary>
	internal static int _CreateNetThread(sTelsalinInterfaces* sdyalog, void* map)
	{
		var sync = new ThreadSync();
		sync._sdyalog = sdyalog;
		sync._map = (ThreadMap*)map;
		sync._thread = new Thread(WaitForAbort);
		sync._thread.IsBackground = true;
		sync._thread.Start();
		((ThreadMap*)map)->sync = SaveObject(sync);
		return 1;
	}

	static void WaitForAbort()
	{
		Thread.Sleep(Timeout.Infinite);
	}

	/// <summary>
	/// Aborts the thread, and with del forgets it; gives 1 while it still runs.
	/// </summary>
	internal static int _AbortNetThread(void* map, int del)
	{
		var m = (ThreadMap*)map;
		var sync = (ThreadSync)GetSavedObject(m->sync);
		sync._thread.Abort();
		sync._thread.Join();
		if (del != 0)
		{
			DestroyHandle(m->sync);
			m->sync = null;
		}
		return sync.Running(sync._thread);
	}

	internal static int _Compact()
	{
		GC.Collect();
		GC.WaitForPendingFinalizers();
		return 1;
	}

	/// <summary>
	/// Forgets the active workspace's dynamic assembly, so that the next one emitted starts anew.
	/// </summary>
	internal static void _EmitClearAppDomain()
	{
		AppDomainThunksImplementation.ClearActiveWorkspace();
	}

	/// <summary>
	/// The interpreter stops using the bridge: every handle it holds is released.
	/// </summary>
	internal static void _BridgeStop()
	{
		lock (live)
		{
			foreach (IntPtr h in live)
				GCHandle.FromIntPtr(h).Free();
			live.Clear();
		}
	}
}

using System;
using System.Collections;
using System.Reflection;
using System.Runtime.InteropServices;
using Telsalin;
using ELTYPES = Telsalin.Interop.ELTYPES;

/// <summary>
/// The bridge's own functions: handles, pockets and the table of services.
/// A handle is GCHandle.ToIntPtr of a GCHandle of the object. A pocket is a header (element type,
/// rank, shape) followed by its elements in ravel order, in unmanaged memory.
/// </summary>
internal static unsafe partial class BridgeModule
{
	// handles

	// The handles not yet destroyed: a freed GCHandle can't be asked whether it is allocated.
	static readonly System.Collections.Generic.HashSet<IntPtr> live = new System.Collections.Generic.HashSet<IntPtr>();

	internal static tagGCHANDLE* SaveObject(object o)
	{
		if (o == null)
			return null;
		IntPtr h = GCHandle.ToIntPtr(GCHandle.Alloc(o));
		lock (live)
			live.Add(h);
		return (tagGCHANDLE*)h;
	}

	internal static object GetSavedObject(tagGCHANDLE* h)
	{
		if (h == null)
			return null;
		return GCHandle.FromIntPtr((IntPtr)h).Target;
	}

	internal static tagGCHANDLE* DupSavedObject(tagGCHANDLE* h)
	{
		return SaveObject(GetSavedObject(h));
	}

	internal static int DestroyHandle(tagGCHANDLE* h)
	{
		lock (live)
			if (!live.Remove((IntPtr)h))
				return 0;
		GCHandle.FromIntPtr((IntPtr)h).Free();
		return 1;
	}

	internal static int IsAllocated(tagGCHANDLE* h)
	{
		lock (live)
			return live.Contains((IntPtr)h) ? 1 : 0;
	}

	/// <summary>
	/// The type named by the type handle, else the object's own type.
	/// </summary>
	internal static Type GetSavedType(object o, tagGCHANDLE* type)
	{
		var t = GetSavedObject(type) as Type;
		if (t != null)
			return t;
		return o == null ? null : o.GetType();
	}

	// pockets

	internal static int ElementSize(ELTYPES t)
	{
		switch (t)
		{
			case ELTYPES.INT32: return 4;
			case ELTYPES.CHAR: return 2;
			default: return 8;
		}
	}

	internal static ELTYPES PockType(Pocket* p) { return (ELTYPES)(*(long*)p); }
	internal static int PockRank(Pocket* p) { return (int)((long*)p)[1]; }
	internal static byte* PockData(Pocket* p) { return (byte*)p + 16 + 8 * PockRank(p); }

	internal static ulong[] PockShape(Pocket* p)
	{
		var shape = new ulong[PockRank(p)];
		for (int i = 0; i < shape.Length; i++)
			shape[i] = ((ulong*)p)[2 + i];
		return shape;
	}

	internal static ulong PockBound(Pocket* p)
	{
		ulong n = 1;
		for (int i = PockRank(p) - 1; i >= 0; i--)
			n *= ((ulong*)p)[2 + i];
		return n;
	}

	/// <summary>
	/// A new pocket with every element zero: 0, a NUL character, a null Pocket* or a null handle.
	/// </summary>
	internal static Pocket* NewPock(ELTYPES t, ulong[] shape)
	{
		ulong n = 1;
		foreach (ulong s in shape)
			n *= s;
		long size = 16 + 8 * shape.Length + (long)n * ElementSize(t);
		var p = (long*)Marshal.AllocHGlobal((IntPtr)size);
		for (long i = 0; i < size / 8; i++)
			p[i] = 0;
		for (long i = size / 8 * 8; i < size; i++)
			((byte*)p)[i] = 0;
		p[0] = (long)t;
		p[1] = shape.Length;
		for (int i = 0; i < shape.Length; i++)
			p[2 + i] = (long)shape[i];
		return (Pocket*)p;
	}

	/// <summary>
	/// Frees a pocket with its nested pockets and the handles it holds.
	/// </summary>
	internal static void FreePock(Pocket* p)
	{
		if (p == null)
			return;
		ELTYPES t = PockType(p);
		if (t == ELTYPES.NESTED || t == ELTYPES.OBJECT)
		{
			var e = (long*)PockData(p);
			for (ulong i = 0, n = PockBound(p); i < n; i++)
			{
				if (t == ELTYPES.NESTED)
					FreePock((Pocket*)e[i]);
				else
					DestroyHandle((tagGCHANDLE*)e[i]);
			}
		}
		Marshal.FreeHGlobal((IntPtr)p);
	}

	internal static Pocket* StringToPock(sTelsalinInterfaces* sdyalog, string str)
	{
		var p = NewPock(ELTYPES.CHAR, new ulong[] { (ulong)str.Length });
		Marshal.Copy(str.ToCharArray(), 0, (IntPtr)PockData(p), str.Length);
		return p;
	}

	internal static string PockToString(Pocket* p)
	{
		if (p == null)
			return null;
		if (PockType(p) != ELTYPES.CHAR)
			throw new InvalidCastException("Not a character array");
		return new string((char*)PockData(p), 0, (int)PockBound(p));
	}

	internal static int ObjectToPock(sTelsalinInterfaces* sdyalog, object o, LOCALP* lp)
	{
		var pp = (Pocket**)lp;
		Pocket* p = ObjectToPock(sdyalog, o);
		FreePock(*pp);
		*pp = p;
		return 1;
	}

	/// <summary>
	/// Numbers become INT32 where they fit and DOUBLE otherwise, characters and strings CHAR, arrays
	/// keep their rank (nested when their items are not all of one simple kind), and any other
	/// object, null too, a reference.
	/// </summary>
	internal static Pocket* ObjectToPock(sTelsalinInterfaces* sdyalog, object o)
	{
		if (o is string)
			return StringToPock(sdyalog, (string)o);
		var a = o as Array;
		if (a != null)
		{
			var shape = new ulong[a.Rank];
			for (int i = 0; i < a.Rank; i++)
				shape[i] = (ulong)a.GetLength(i);
			Type et = a.GetType().GetElementType();
			ELTYPES t = ELTYPES.NESTED;
			if (et == typeof(char))
				t = ELTYPES.CHAR;
			else if (et == typeof(double) || et == typeof(float) || et == typeof(decimal))
				t = ELTYPES.DOUBLE;
			else if (et.IsPrimitive && et != typeof(IntPtr) && et != typeof(UIntPtr))
				t = ELTYPES.INT32;
			if (t == ELTYPES.INT32)
				foreach (object x in a)
					if (!(ScalarOf(x) is int))
						t = ELTYPES.DOUBLE;
			var p = NewPock(t, shape);
			byte* d = PockData(p);
			int k = 0;
			foreach (object x in a)
			{
				if (t == ELTYPES.NESTED)
					((long*)d)[k] = (long)ObjectToPock(sdyalog, x);
				else
					WriteScalar(p, k, t == ELTYPES.DOUBLE ? Convert.ToDouble(x) : ScalarOf(x));
				k++;
			}
			return p;
		}
		object s = ScalarOf(o);
		if (!(s is int || s is double || s is char))
		{
			var r = NewPock(ELTYPES.OBJECT, new ulong[0]);
			*(long*)PockData(r) = (long)SaveObject(o);
			return r;
		}
		ELTYPES st = ELTYPES.CHAR;
		if (s is int)
			st = ELTYPES.INT32;
		else if (s is double)
			st = ELTYPES.DOUBLE;
		var q = NewPock(st, new ulong[0]);
		WriteScalar(q, 0, s);
		return q;
	}

	/// <summary>
	/// The simple APL value of a .NET primitive: an int where it fits, else a double, or the char;
	/// any other object is returned as it is.
	/// </summary>
	static object ScalarOf(object o)
	{
		if (o is bool)
			return (bool)o ? 1 : 0;
		if (o is char || o is int || o is double)
			return o;
		if (o is sbyte || o is byte || o is short || o is ushort)
			return Convert.ToInt32(o);
		if (o is uint || o is long || o is ulong)
		{
			decimal m = Convert.ToDecimal(o);
			if (m >= int.MinValue && m <= int.MaxValue)
				return (int)m;
			return (double)m;
		}
		if (o is float || o is decimal)
			return Convert.ToDouble(o);
		return o;
	}

	static void WriteScalar(Pocket* p, int k, object v)
	{
		byte* d = PockData(p);
		switch (PockType(p))
		{
			case ELTYPES.INT32: ((int*)d)[k] = (int)v; break;
			case ELTYPES.DOUBLE: ((double*)d)[k] = (double)v; break;
			case ELTYPES.CHAR: ((char*)d)[k] = (char)v; break;
		}
	}

	/// <summary>
	/// Element k of a pocket as a .NET value: a nested element is converted whole.
	/// </summary>
	internal static object PockElement(sTelsalinInterfaces* sdyalog, Pocket* p, ulong k, Type t)
	{
		byte* d = PockData(p);
		switch (PockType(p))
		{
			case ELTYPES.INT32: return ((int*)d)[k];
			case ELTYPES.DOUBLE: return ((double*)d)[k];
			case ELTYPES.CHAR: return ((char*)d)[k];
			case ELTYPES.NESTED: return PockToType(sdyalog, ((Pocket**)d)[k], -1, t);
			default: return GetSavedObject(((tagGCHANDLE**)d)[k]);
		}
	}

	/// <summary>
	/// Converts a pocket to a .NET value, to type t where one is given: a scalar to its value, a
	/// character vector to a string, any other array to an Array of its rank.
	/// </summary>
	internal static object PockToType(sTelsalinInterfaces* sdyalog, Pocket* p, int x, Type t)
	{
		if (p == null)
			return null;
		if (t == typeof(object))
			t = null;
		ELTYPES et = PockType(p);
		int rank = PockRank(p);
		if (t != null && t.IsArray || t == null && rank > 0 && !(rank == 1 && et == ELTYPES.CHAR))
		{
			Type elt = typeof(object);
			if (t != null)
				elt = t.GetElementType();
			else if (et == ELTYPES.INT32)
				elt = typeof(int);
			else if (et == ELTYPES.DOUBLE)
				elt = typeof(double);
			else if (et == ELTYPES.CHAR)
				elt = typeof(char);
			ulong[] shape = PockShape(p);
			int r = t != null ? t.GetArrayRank() : rank;
			if (r != rank && r != 1)
				throw new InvalidCastException("Rank of array does not match " + t);
			var lengths = new int[r];
			for (int i = 0; i < r; i++)
				lengths[i] = r == rank ? (int)shape[i] : (int)PockBound(p);
			Array a = Array.CreateInstance(elt, lengths);
			var idx = new int[r];
			for (ulong k = 0, n = PockBound(p); k < n; k++)
			{
				a.SetValue(ConvertTo(PockElement(sdyalog, p, k, elt), elt), idx);
				for (int i = r - 1; i >= 0 && ++idx[i] == lengths[i]; i--)
					idx[i] = 0;
			}
			return a;
		}
		if (et == ELTYPES.CHAR && (rank == 1 || t == typeof(string)))
			return ConvertTo(PockToString(p), t);
		if (PockBound(p) != 1)
			throw new InvalidCastException("Cannot convert an array of " + PockBound(p) + " items to " + (t == null ? "a scalar" : t.ToString()));
		return ConvertTo(PockElement(sdyalog, p, 0, t), t);
	}

	static object ConvertTo(object v, Type t)
	{
		if (t == null || v == null || t.IsInstanceOfType(v))
			return v;
		if (t == typeof(bool))
		{
			int b = Convert.ToInt32(v);
			if ((uint)b > 1u)
				throw new OverflowException();
			return b == 1;
		}
		if (t == typeof(string) && v is char)
			return v.ToString();
		if (t.IsEnum)
			return Enum.ToObject(t, v);
		if (v is double && t != typeof(double) && t != typeof(float) && t != typeof(decimal) && t.IsPrimitive && Math.Floor((double)v) != (double)v)
			throw new InvalidCastException("Cannot convert " + v + " to " + t);
		return Convert.ChangeType(v, t);
	}

	// links from exported classes

	internal static long ToTelsalinCreateCount()
	{
		return Telsalin.ToTelsalin.CreateCount;
	}

	internal static long ToTelsalinDisposeCount()
	{
		return Telsalin.ToTelsalin.DisposeCount;
	}

	/// <summary>
	/// A status line in the interpreter's session.
	/// </summary>
	internal static void OutputStatusString(sTelsalinInterfaces* sdyalog, int a, string msg, int code)
	{
		var ws = Telsalin.Interpreter.Workspace.From(sdyalog);
		(ws == null ? Console.Out : ws.Output).WriteLine(msg);
	}

	// the table of services

	/// <summary>
	/// n zeroed tables of function pointers.
	/// </summary>
	internal static void* @new(int n)
	{
		int size = n * sizeof(AppDomainThunksNative);
		var p = (byte*)Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++)
			p[i] = 0;
		return p;
	}

	/// <summary>
	/// Writes the function pointer of each delegate, in the order given (that of tagDelegates), into
	/// the table, and returns the table's address. The delegates themselves stay alive in Fns.
	/// </summary>
	internal static long bgv(AppDomainThunksNative* table, int flags, params object[] fns)
	{
		var slots = (IntPtr*)table;
		int i = 0;
		foreach (object f in fns)
		{
			if (f is Delegate)
				slots[i++] = Marshal.GetFunctionPointerForDelegate((Delegate)f);
		}
		return (long)table;
	}

	/// <summary>
	/// The product hides some of its strings from readers; none are decoded here, so ber does nothing
	/// and bes gives no string.
	/// </summary>
	internal static void ber(int a, int b, int c)
	{
	}

	internal static char* bes(int a, int b, int c)
	{
		return null;
	}
}

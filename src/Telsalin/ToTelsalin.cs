using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Telsalin.Interpreter;

namespace Telsalin
{
  /// <summary>
  /// The link from a class exported from an APL workspace to the interpreter that runs it: its
  /// instances are registered there, their fields live there, and its methods are APL functions.
  /// </summary>
  public unsafe class ToTelsalin : ISTelsalinProvider
  {
    internal static long CreateCount;
    internal static long DisposeCount;

    private readonly Workspace _ws;
    private readonly string _className;
    private readonly int _debug;

    public ToTelsalin(Assembly assembly, string workspace, string className, int debug, Type type)
      : this(assembly, workspace, className, debug, type, null, null, null)
    {
    }

    public ToTelsalin(Assembly assembly, string workspace, string className, int debug, Type type, string s1, string s2, TelsalinInterpreter interpreter)
    {
      if (interpreter == null)
        interpreter = TelsalinInterpreter.Default;
      _ws = interpreter.Load(workspace);
      _className = className;
      _debug = debug;
    }

    /// <summary>
    /// The link of a class emitted into a running workspace: sdyalog is that workspace's interface
    /// block, idxTemplate the class's number there.
    /// </summary>
    public ToTelsalin(IntPtr sdyalog, IntPtr ptrs, int idxTemplate, int debug)
    {
      _ws = Workspace.From((sTelsalinInterfaces*)sdyalog);
      _className = _ws.ClassNames[idxTemplate];
      _debug = debug;
    }

    /// <summary>
    /// The link of a class exported from the workspace named by its namespace.
    /// </summary>
    public static ToTelsalin Load(Type type)
    {
      string workspace = type.Namespace;
      if (workspace == null)
        workspace = type.Name;
      return new ToTelsalin(type.Assembly, workspace, type.FullName, 0, type);
    }

    sTelsalinInterfaces* ISTelsalinProvider.get_sdyalog()
    {
      return _ws.Interfaces;
    }

    public int InstanceCreate(object instance, object args)
    {
      Interlocked.Increment(ref CreateCount);
      return _ws.NewInstance(_className);
    }

    /// <summary>
    /// Releases the instance in the interpreter: 1, or 0 when it was disposed already.
    /// </summary>
    public int InstanceDispose(int idx, int dispose, int disposed)
    {
      Workspace.Instance i = _ws.Instances[idx];
      if (disposed != 0 || i.Disposed)
      {
        return 0;
      }
      i.Disposed = true;
      foreach (IntPtr p in i.Fields.Values)
      {
        BridgeModule.FreePock((Pocket*)p);
      }
      i.Fields.Clear();
      Interlocked.Increment(ref DisposeCount);
      return 1;
    }

    /// <summary>
    /// Sets the instance's .NET field to the initial value its class gives it in the workspace.
    /// </summary>
    public void InitializeInstanceField(object instance, Type type, string name)
    {
      FieldInfo f = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      f.SetValue(instance, this.Initial(name, f.FieldType));
    }

    /// <summary>
    /// Sets the static .NET field to the initial value, and from now on keeps the field in the
    /// workspace once for the class, shared by its instances.
    /// </summary>
    public void InitializeSharedField(Type type, string name)
    {
      FieldInfo f = type.GetField(name, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
      object value = this.Initial(name, f.FieldType);
      f.SetValue(null, value);
      Workspace.Keep(_ws.SharedFields, Workspace.Key(_className, name), BridgeModule.ObjectToPock(_ws.Interfaces, value));
    }

    private object Initial(string name, Type type)
    {
      IntPtr p;
      if (!_ws.FieldDefaults.TryGetValue(Workspace.Key(_className, name), out p))
      {
        return type.IsValueType ? Activator.CreateInstance(type) : null;
      }
      return BridgeModule.PockToType(_ws.Interfaces, (Pocket*)p, -1, type);
    }

    /// <summary>
    /// A field of the class that the workspace shares between instances, else the instance's own.
    /// </summary>
    private Dictionary<string, IntPtr> FieldsOf(int idx, string name, out string key)
    {
      key = Workspace.Key(_className, name);
      if (_ws.SharedFields.ContainsKey(key))
      {
        return _ws.SharedFields;
      }
      key = name;
      return _ws.Instances[idx].Fields;
    }

    public object GetTriggeredField(int idx, string name, Type type)
    {
      string key;
      IntPtr p;
      if (!this.FieldsOf(idx, name, out key).TryGetValue(key, out p))
      {
        return this.Initial(name, type);
      }
      return BridgeModule.PockToType(_ws.Interfaces, (Pocket*)p, -1, type);
    }

    public void SetTriggeredField(int idx, string name, object value, Type type)
    {
      string key;
      Dictionary<string, IntPtr> fields = this.FieldsOf(idx, name, out key);
      Workspace.Keep(fields, key, BridgeModule.ObjectToPock(_ws.Interfaces, value));
    }

    /// <summary>
    /// Calls the APL function name for instance idx with the arguments as one nested vector, and
    /// gives its result as type result.
    /// </summary>
    public object Invoke(int idx, string name, object[] args, Type result)
    {
      return BridgeModule.CallApl(_ws, name, idx, args, result);
    }
  }

  /// <summary>
  /// The interpreter a link runs in, with the workspaces it has loaded; null stands for Default.
  /// </summary>
  public class TelsalinInterpreter
  {
    internal static readonly TelsalinInterpreter Default = new TelsalinInterpreter();

    private readonly Dictionary<string, Workspace> _workspaces = new Dictionary<string, Workspace>();

    internal Workspace Load(string name)
    {
      lock (_workspaces)
      {
        Workspace ws;
        if (!_workspaces.TryGetValue(name, out ws))
        {
          ws = new Workspace(name);
          _workspaces.Add(name, ws);
        }
        return ws;
      }
    }
  }
}

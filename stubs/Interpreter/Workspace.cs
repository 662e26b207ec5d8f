// Stand-in for the native APL interpreter that loads the bridge and is called by it. It can't be
// had here, so this plain replacement keeps, for each workspace loaded by name, the values of its
// variables (as pockets), the instances of its exported classes with their fields, and the
// functions it defines. It runs no APL: each function is a small C# delegate over pockets, and a
// workspace holds only what a caller in this repository names (Workspaces.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Telsalin.Interpreter
{
  /// <summary>
  /// An APL function: takes its arguments as one nested vector (null for none), gives its result
  /// (null for none). Pockets it is given stay the caller's.
  /// </summary>
  internal unsafe delegate Pocket* AplFunction(Workspace ws, int instance, Pocket* args);

  internal unsafe class Workspace
  {
    internal readonly string Name;
    internal readonly sTelsalinInterfaces* Interfaces;
    internal TextWriter Output = Console.Out;
    internal readonly Dictionary<string, AplFunction> Functions = new Dictionary<string, AplFunction>();
    internal readonly Dictionary<string, IntPtr> Variables = new Dictionary<string, IntPtr>();
    /// <summary>
    /// Initial values of class fields, by class and field name.
    /// </summary>
    internal readonly Dictionary<string, IntPtr> FieldDefaults = new Dictionary<string, IntPtr>();
    /// <summary>
    /// Fields of the classes that are shared, by class and field name.
    /// </summary>
    internal readonly Dictionary<string, IntPtr> SharedFields = new Dictionary<string, IntPtr>();
    internal readonly List<Instance> Instances = new List<Instance>();
    /// <summary>
    /// The classes emitted from this workspace, by their number.
    /// </summary>
    internal readonly List<string> ClassNames = new List<string>();

    /// <summary>
    /// The data index: what each bound id refers to, a variable or a namespace (whose members
    /// are the variables named with its name and a dot), and the handlers bound to it.
    /// </summary>
    internal readonly List<DataEntry> Data = new List<DataEntry>();

    internal class DataEntry
    {
      internal string Variable;
      internal int Token;
      internal Type RowType;
      internal readonly List<object> Handlers = new List<object>();
    }

    /// <summary>
    /// Puts the variable in the data index, giving its id; the token is checked on each use.
    /// </summary>
    internal int Bind(string variable, out int token)
    {
      token = Data.Count + 1000;
      Data.Add(new DataEntry { Variable = variable, Token = token });
      return Data.Count - 1;
    }

    internal DataEntry Entry(int id, int token)
    {
      if (id < 0 || id >= Data.Count || Data[id].Token != token)
        throw new ArgumentException("No data bound as " + id + "/" + token);
      return Data[id];
    }

    internal object Get(string variable, Type type)
    {
      IntPtr p;
      if (!Variables.TryGetValue(variable, out p))
        throw new MissingFieldException("VALUE ERROR: " + variable);
      return BridgeModule.PockToType(Interfaces, (Pocket*)p, -1, type);
    }

    internal void Set(string variable, object value)
    {
      Keep(Variables, variable, BridgeModule.ObjectToPock(Interfaces, value));
    }

    internal class Instance
    {
      internal string ClassName;
      internal bool Disposed;
      internal readonly Dictionary<string, IntPtr> Fields = new Dictionary<string, IntPtr>();
    }

    internal Workspace(string name)
    {
      Name = name;
      Interfaces = (sTelsalinInterfaces*)Marshal.AllocHGlobal(sizeof(sTelsalinInterfaces));
      *Interfaces = new sTelsalinInterfaces();
      Interfaces->interpreter = BridgeModule.SaveObject(this);
      Workspaces.Fill(this);
    }

    internal static Workspace From(sTelsalinInterfaces* sdyalog)
    {
      return sdyalog == null ? null : BridgeModule.GetSavedObject(sdyalog->interpreter) as Workspace;
    }

    internal static string Key(string className, string name)
    {
      return className + "." + name;
    }

    /// <summary>
    /// Replaces a pocket kept under key, freeing the old one.
    /// </summary>
    internal static void Keep(Dictionary<string, IntPtr> d, string key, Pocket* p)
    {
      IntPtr old;
      if (d.TryGetValue(key, out old))
        BridgeModule.FreePock((Pocket*)old);
      d[key] = (IntPtr)p;
    }

    internal int NewInstance(string className)
    {
      Instances.Add(new Instance { ClassName = className });
      return Instances.Count - 1;
    }

    internal Pocket* Call(string name, int instance, Pocket* args)
    {
      AplFunction fn;
      if (!Functions.TryGetValue(name, out fn))
        throw new MissingMethodException("VALUE ERROR: " + name + " is not defined in workspace " + Name);
      return fn(this, instance, args);
    }
  }
}

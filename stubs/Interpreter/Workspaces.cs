// Stand-in content for the APL workspaces that callers in this repository name. The workspaces'
// APL is not in this repository; each function here does what its callers need of it, plainly.
namespace Telsalin.Interpreter
{
  internal static unsafe class Workspaces
  {
    internal static void Fill(Workspace ws)
    {
      switch (ws.Name)
      {
        case "TelsalinBridgeExample":
          // ConvertToArray: its arguments as one two-item vector.
          ws.Functions["ConvertToArray"] = (w, i, args) => BridgeModule.ObjectToPock(w.Interfaces, BridgeModule.PockToType(w.Interfaces, args, -1, typeof(object[])));
          break;
        case "host":
          // The handler stubs/Host gives a .NET event: it says what it was called with.
          ws.Functions["OnChanged"] = (w, i, args) =>
          {
            Arguments(w, i, "OnChanged", args);
            return null;
          };
          // The class stubs/Host exports: Demo.Counter, whose Start begins at 10 and whose Twice
          // doubles its argument.
          ws.ClassNames.Add("Demo.Counter");
          Workspace.Keep(ws.FieldDefaults, "Demo.Counter.Start", BridgeModule.ObjectToPock(ws.Interfaces, 10));
          ws.Functions["Twice"] = (w, i, args) => BridgeModule.ObjectToPock(w.Interfaces, 2 * (int)Arguments(w, i, "Twice", args)[0]);
          break;
        case "temp":
          // The postback handlers of the temperature controls: each keeps what it was given in the
          // instance's fields and says so on the session's output.
          ws.Functions["LoadPostData"] = (w, i, args) =>
          {
            object[] a = Arguments(w, i, "LoadPostData", args);
            Workspace.Instance inst = w.Instances[i];
            bool changed = !inst.Fields.ContainsKey("Value") || !Equals(BridgeModule.PockToType(w.Interfaces, (Pocket*)inst.Fields["Value"], -1, typeof(string)), a[1]);
            Workspace.Keep(inst.Fields, "Value", BridgeModule.ObjectToPock(w.Interfaces, a[1]));
            return BridgeModule.ObjectToPock(w.Interfaces, changed);
          };
          ws.Functions["RaisePostBackEvent"] = (w, i, args) =>
          {
            Workspace.Keep(w.Instances[i].Fields, "EventArgument", BridgeModule.ObjectToPock(w.Interfaces, Arguments(w, i, "RaisePostBackEvent", args)[0]));
            return null;
          };
          ws.Functions["RaisePostDataChangedEvent"] = (w, i, args) =>
          {
            Arguments(w, i, "RaisePostDataChangedEvent", args);
            return null;
          };
          break;
      }
    }

    static object[] Arguments(Workspace ws, int instance, string fn, Pocket* args)
    {
      object[] a = (object[])BridgeModule.PockToType(ws.Interfaces, args, -1, typeof(object[]));
      ws.Output.WriteLine("{0}[{1}] {2} {3}", instance < 0 ? ws.Name : ws.Instances[instance].ClassName, instance, fn, string.Join(" ", a));
      return a;
    }
  }
}

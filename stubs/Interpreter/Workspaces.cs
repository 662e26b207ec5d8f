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
          ws.Functions["ConvertToArray"] = (w, i, args) => Module1.ObjectToPock(w.Interfaces, Module1.PockToType(w.Interfaces, args, -1, typeof(object[])));
          break;
      }
    }
  }
}

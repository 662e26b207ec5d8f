/*
 * Builds a new assembly through the workspace services, with one class Shapes.Box backed by
 * interpreter code, and checks that the emitted type runs through the interpreter and that a bad
 * version is reported. Export makes its calls in a fixed order: NewWorkspace, NewNamespace, the
 * Emit calls for each member, FinalizeNamespace and last FinalizeWorkspace, which yields the
 * Assembly.
 */
using System;
using System.IO;
using System.Reflection;
using BRIDGE;
using Telsalin;
using Xunit;
using static Host;

/// <summary>
/// A class exported from a workspace of the interpreter stand-in, as the interpreter drives it.
/// </summary>
public unsafe class ExportTests
{
    static readonly Telsalin.Interpreter.Workspace ws = TelsalinInterpreter.Default.Load("ExportTests");

    static Type Export(string assembly, string[,] verinfo, string file = null)
    {
        // Both tests share the static workspace, so the class name, the Scale function and the
        // Label default are set up only on the first call.
        if (ws.ClassNames.Count == 0)
        {
            ws.ClassNames.Add("Shapes.Box");
            ws.Functions["Scale"] = (w, i, args) =>
            {
                var a = (object[])BridgeModule.PockToType(w.Interfaces, args, -1, typeof(object[]));
                // Scale multiplies its two arguments, so 6 and 7 give 42.
                return BridgeModule.ObjectToPock(w.Interfaces, (int)a[0] * (int)a[1]);
            };
            Telsalin.Interpreter.Workspace.Keep(ws.FieldDefaults, "Shapes.Box.Label", BridgeModule.StringToPock(ws.Interfaces, "box"));
        }
        // A null file gives a null pointer here, so WORKSPACEINFO.file is null when no file is
        // passed.
        fixed (char* name = assembly, f = file, cls = "Shapes.Box", scale = "Scale", label = "Label", width = "Width")
        {
            var wi = new WORKSPACEINFO { name = name, file = f, verinfo = verinfo == null ? null : Slot(verinfo), debug = 1 };
            tagGCHANDLE* hws = Service<del_NewWorkspace>("NewWorkspace")(null, ws.Interfaces, &wi, 1);
            var ni = new NAMESPACEINFO { name = cls };
            tagGCHANDLE* hns = Service<del_NewNamespace>("NewNamespace")(null, ws.Interfaces, hws, &ni);
            Service<del_EmitFunction>("EmitFunction")(null, ws.Interfaces, hws, hns, scale, Slot(new object[] { "System.Int32", "System.Int32", "System.Int32" }));
            // In the test below Label reads back as a field and Width as a property.
            var fi = new NETFIELDINFO { name = label, type = Slot("System.String"), flags = 4 };
            Service<del_EmitField>("EmitField")(null, ws.Interfaces, hws, hns, &fi);
            fi = new NETFIELDINFO { name = width, type = Slot("System.Double"), flags = 2 };
            Service<del_EmitField>("EmitField")(null, ws.Interfaces, hws, hns, &fi);
            Service<del_EmitEvent>("EmitEvent")(null, ws.Interfaces, hws, hns, Slot(new object[] { "Resized", "System.EventHandler" }));
            Service<del_FinalizeNamespace>("FinalizeNamespace")(null, ws.Interfaces, hns, &ni);
            var a = (Assembly)BridgeModule.GetSavedObject(Service<del_FinalizeWorkspace>("FinalizeWorkspace")(null, ws.Interfaces, hws, &wi));
            return a.GetType("Shapes.Box");
        }
    }

    [Fact]
    public void ExportedClassRunsThroughTheInterpreter()
    {
        // Each test emits under its own assembly name.
        Type box = Export("ExportedBoxes", null);
        int instances = ws.Instances.Count;
        long disposed = Diagnostics.DisposeCount;
        object b = Activator.CreateInstance(box);
        Assert.Equal(instances + 1, ws.Instances.Count);
        Assert.Equal("Shapes.Box", ws.Instances[instances].ClassName);
        Assert.Equal("box", box.GetField("Label").GetValue(b));
        Assert.Equal(42, box.GetMethod("Scale").Invoke(b, new object[] { 6, 7 }));
        box.GetProperty("Width").SetValue(b, 2.5);
        Assert.Equal(2.5, box.GetProperty("Width").GetValue(b));
        Assert.NotNull(box.GetEvent("Resized"));
        ((IDisposable)b).Dispose();
        ((IDisposable)b).Dispose();
        // Disposing twice raises the count only once.
        Assert.Equal(disposed + 1, Diagnostics.DisposeCount);
    }

    [Fact]
    public void InvalidVersionFallsBackAndIsReported()
    {
        var output = new StringWriter();
        ws.Output = output;
        Type box = Export("VersionedBoxes", new[,] { { "AssemblyVersion", "one.two" }, { "AssemblyTitle", "Boxes" } });
        Assert.Equal(new Version(0, 0, 0, 0), box.Assembly.GetName().Version);
        Assert.Contains("Version set to \"0.0.0.0\"", output.ToString());
    }
}

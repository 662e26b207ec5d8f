/*
 * Checks two server-control classes: one whose Export event keeps a single handler at a time, and
 * one whose postback calls are passed on to an interpreter workspace named "temp", where the test
 * reads back the fields of the last created instance.
 */
using System.Collections.Specialized;
using DalvaTia;
using Telsalin;
using Xunit;

public unsafe class ControlTests
{
    [Fact]
    public void ExportKeepsOnlyTheNewestHandler()
    {
        var c = new TemperatureConverterCtl3();
        int first = 0, second = 0;
        // Raising with no handler attached must not throw.
        c.RaiseExport(c, new ExportEventArgs());
        c.Export += (s, e) => first++;
        c.Export += (s, e) => second++;
        c.RaiseExport(c, new ExportEventArgs());
        Assert.Equal(new[] { 0, 1 }, new[] { first, second });
        // Removing a delegate that was never added still stops the stored handler, so second stays
        // at 1.
        c.Export -= (s, e) => { };
        c.RaiseExport(c, new ExportEventArgs());
        Assert.Equal(1, second);
    }

    [Fact]
    public void PostbackReachesTheLinkWithThePostedValues()
    {
        var c = new TemperatureConverterCtl2();
        var posted = new NameValueCollection { { "celsius", "100" } };
        Assert.True(c.LoadPostData("celsius", posted));
        Assert.False(c.LoadPostData("celsius", posted));
        c.RaisePostBackEvent("convert");
        c.RaisePostDataChangedEvent();
        Telsalin.Interpreter.Workspace ws = TelsalinInterpreter.Default.Load("temp");
        Telsalin.Interpreter.Workspace.Instance i = ws.Instances[ws.Instances.Count - 1];
        Assert.Equal("DalvaTia.TemperatureConverterCtl2", i.ClassName);
        Assert.Equal("100", BridgeModule.PockToString((Pocket*)i.Fields["Value"]));
        Assert.Equal("convert", BridgeModule.PockToString((Pocket*)i.Fields["EventArgument"]));
    }
}

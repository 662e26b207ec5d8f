/*
 * Drives the session services that tie .NET objects to interpreter code: event handlers that call
 * a workspace function, exceptions carrying interpreter error details, message text for the
 * interpreter, enumeration, thread control and sorting. All tests share one static workspace whose
 * Functions entries are called as the interpreter's functions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using BRIDGE;
using Telsalin;
using Xunit;
using static Host;

public unsafe class SessionTests
{
    static readonly Telsalin.Interpreter.Workspace ws = TelsalinInterpreter.Default.Load("SessionTests");

    static object Value(LOCALP* lp) { return BridgeModule.PockToType(ws.Interfaces, *(Pocket**)lp, -1, null); }

    public class Source
    {
        public event PropertyChangedEventHandler Changed;
        public void Fire(string name) { Changed?.Invoke(this, new PropertyChangedEventArgs(name)); }
    }

    [Fact]
    public void EventRunsTheAplFunctionUntilAllEventsAreRemoved()
    {
        var calls = new List<object[]>();
        // The function records its arguments, so each firing shows up as one entry of sender and
        // event args.
        ws.Functions["OnChanged"] = (w, i, args) =>
        {
            calls.Add((object[])BridgeModule.PockToType(w.Interfaces, args, -1, typeof(object[])));
            return null;
        };
        var source = new Source();
        var events = new Hashtable();
        tagGCHANDLE* h = BridgeModule.SaveObject(source), he = BridgeModule.SaveObject(events);
        // These two names go in as zero-terminated ASCII bytes, unlike the char strings of the
        // other calls.
        fixed (byte* name = Encoding.ASCII.GetBytes("Changed\0"), fn = Encoding.ASCII.GetBytes("OnChanged\0"))
            Assert.Equal(1, Service<del_SetEventHandlerWeak>("SetEventHandlerWeak")(null, ws.Interfaces, h, -1, he, new WEAK_REFERENCE(), new WEAK_REFERENCE(), name, fn));
        source.Fire("Width");
        Assert.Same(source, calls[0][0]);
        Assert.Equal("Width", ((PropertyChangedEventArgs)calls[0][1]).PropertyName);
        fixed (char* name = "Changed")
        {
            // The handler is found before RemoveAllEvents and not after, and a later firing no
            // longer calls the function.
            Assert.Equal(1, Service<del_GetEventHandler>("GetEventHandler")(null, ws.Interfaces, h, -1, he, name));
            Assert.Equal(1, Service<del_RemoveAllEvents>("RemoveAllEvents")(null, ws.Interfaces, h, he));
            Assert.Equal(0, Service<del_GetEventHandler>("GetEventHandler")(null, ws.Interfaces, h, -1, he, name));
        }
        source.Fire("Height");
        Assert.Single(calls);
    }

    [Fact]
    public void ExceptionFromAplCarriesNumberMessageAndInner()
    {
        tagGCHANDLE* inner = BridgeModule.SaveObject(new FormatException("bad"));
        fixed (char* msg = "DOMAIN ERROR", stack = "Fn[2]", source = "ws")
        {
            var e = (TelsalinException)BridgeModule.GetSavedObject(Service<del_CreateTelsalinException>("CreateTelsalinException")(null, ws.Interfaces, 11, msg, stack, source, inner));
            Assert.Equal(11, e.ErrorNumber);
            Assert.Equal("DOMAIN ERROR", e.Message);
            Assert.Equal("Fn[2]", e.StackTrace);
            Assert.IsType<FormatException>(e.InnerException);
        }
        byte* ascii = stackalloc byte[8];
        // With room for 8 bytes, seven characters and the terminating zero fit, so "LENGTH ERROR"
        // is cut to "LENGTH " and the count is 7.
        Assert.Equal(7, Service<del_GetExceptionMessage>("GetExceptionMessage")(null, ws.Interfaces, BridgeModule.SaveObject(new Exception("LENGTH ERROR")), (char*)ascii, 1, 8));
        Assert.Equal("LENGTH ", new string((sbyte*)ascii));
        // With the interpreter's table a character is written as its place in it, '?' where absent.
        char* table = stackalloc char[256];
        for (int i = 0; i < 256; i++)
            table[i] = (char)i;
        // The slot that held 'E' now holds '⍴'.
        table['E'] = '⍴';
        Service<del_SetUnicodeTable>("SetUnicodeTable")(null, ws.Interfaces, table);
        Service<del_GetExceptionMessage>("GetExceptionMessage")(null, ws.Interfaces, BridgeModule.SaveObject(new Exception("⍴ ERROR")), (char*)ascii, 1, 8);
        // The table is cleared before asserting, so a failure here cannot leave it set for other
        // tests.
        BridgeModule.UnicodeTable = null;
        // '⍴' is found in the slot of 'E' and written as 'E', while 'E' itself is no longer in the
        // table and becomes '?'.
        Assert.Equal("E ?RROR", new string((sbyte*)ascii));
    }

    [Fact]
    public void EnumeratingAListGivesAllItemsThenEnd()
    {
        tagGCHANDLE* en = Service<del_EnumeratorCreate>("EnumeratorCreate")(null, ws.Interfaces, BridgeModule.SaveObject(new List<int> { 4, 5, 6 }));
        LOCALP* item = Slot();
        var seen = new List<object>();
        // GetNext returns nonzero while it writes an item, and 0 once the three are used up.
        while (Service<del_EnumeratorGetNext>("EnumeratorGetNext")(null, ws.Interfaces, en, item) != 0)
            seen.Add(Value(item));
        Assert.Equal(new object[] { 4, 5, 6 }, seen);
        // On the exhausted enumerator GetAll returns 0.
        Assert.Equal(0, Service<del_EnumeratorGetAll>("EnumeratorGetAll")(null, ws.Interfaces, en, item));
    }

    [Fact]
    public void AbortedNetThreadIsReportedStopped()
    {
        var map = new ThreadMap();
        Assert.Equal(1, Service<del_CreateNetThread>("CreateNetThread")(null, ws.Interfaces, &map));
        // Aborting the thread just created returns 0.
        Assert.Equal(0, Service<del_AbortNetThread>("AbortNetThread")(null, ws.Interfaces, &map, 1));
    }

    [Fact]
    public void SortingFollowsTheTypesOperators()
    {
        var values = new[] { 3m, -1m, 2m };
        tagGCHANDLE** h = stackalloc tagGCHANDLE*[3];
        for (int i = 0; i < 3; i++)
            h[i] = BridgeModule.SaveObject(values[i]);
        // With a last argument of 0 the decimals 3, -1, 2 come back as 3, 2, -1.
        Assert.Equal(1, Service<del_SortRefArray>("SortRefArray")(null, ws.Interfaces, h, 3, 0));
        Assert.Equal(new object[] { 3m, 2m, -1m }, new[] { BridgeModule.GetSavedObject(h[0]), BridgeModule.GetSavedObject(h[1]), BridgeModule.GetSavedObject(h[2]) });
        h[0] = BridgeModule.SaveObject(new object());
        // A plain object in the array makes the sort return 0.
        Assert.Equal(0, Service<del_SortRefArray>("SortRefArray")(null, ws.Interfaces, h, 3, 1));
    }
}

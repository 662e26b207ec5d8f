/*
 * Binds workspace variables to data-bound handler objects through the NewDataBoundHandler service
 * and checks that the two stay in step: changes made through a handler are written back to the
 * variable, and changes announced by the interpreter reach the handler's listeners. Most tests go
 * through Bind and Value, and all share one static workspace, so each test binds its own variable
 * name.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows.Forms;
using BRIDGE;
using Telsalin;
using Telsalin.Data;
using Xunit;
using static Host;

public unsafe class DataBindingTests
{
    static readonly Telsalin.Interpreter.Workspace ws = TelsalinInterpreter.Default.Load("DataBindingTests");

    /// <summary>
    /// A null value skips the Set, for variables already assigned, as Cfg is. The service fills
    /// info.handler and must return 1; the return stays inside the fixed block so the name pointer
    /// is pinned while the service reads it.
    /// </summary>
    static tagGCHANDLE* Bind(string variable, object value, int kind = 0, string[] columns = null, tagGCHANDLE* parent = null)
    {
        if (value != null)
            ws.Set(variable, value);
        int token;
        fixed (char* name = variable)
        {
            var info = new DATA_HANDLER_INFO { id = ws.Bind(variable, out token), kind = kind, name = name, parent = parent, columns = columns == null ? null : Slot(columns) };
            info.token = token;
            Assert.Equal(1, Service<del_NewDataBoundHandler>("NewDataBoundHandler")(null, ws.Interfaces, &info));
            return info.handler;
        }
    }

    static object[] Value(string variable) { return (object[])ws.Get(variable, typeof(object[])); }

    [Fact]
    public void BoundListWritesTheVariableAndTellsItsListeners()
    {
        var list = (DataBoundListHandler)BridgeModule.GetSavedObject(Bind("Letters", new object[] { "a", "b" }));
        var changes = new ArrayList();
        list.ListChanged += (o, e) => changes.Add(e.ListChangedType);
        list.CollectionChanged += (o, e) => changes.Add(e.Action);
        Assert.Equal("b", list[1]);
        // Trace: a,b gets c appended and z inserted at 0, giving z,a,b,c; removing a, dropping
        // index 0 and replacing index 1 then leaves b,q.
        list.Add("c");
        list.Insert(0, "z");
        Assert.Equal(new object[] { "z", "a", "b", "c" }, Value("Letters"));
        Assert.Equal(4, list.Count);
        list.Remove("a");
        list.RemoveAt(0);
        list[1] = "q";
        Assert.Equal(new object[] { "b", "q" }, Value("Letters"));
        Assert.Equal(1, list.IndexOf("q"));
        // The five changes give ten notifications in all, and the first two are Reset on both
        // events.
        Assert.Equal(new object[] { ListChangedType.Reset, NotifyCollectionChangedAction.Reset }, changes.GetRange(0, 2).ToArray());
        Assert.Equal(10, changes.Count);
        list.Clear();
        Assert.Empty(list);
        // A handler bound to no variable reports -1 rather than failing.
        Assert.Equal(-1, new DataBoundListHandler().IndexOf(null));
        list.Add(null);
        Assert.Equal(new object[] { null }, Value("Letters"));
    }

    [Fact]
    public void ItemChangedByTheInterpreterReachesCollectionListeners()
    {
        tagGCHANDLE* h = Bind("Digits", new object[] { 1, 2 });
        var list = (DataBoundListHandler)BridgeModule.GetSavedObject(h);
        var seen = new ArrayList();
        list.CollectionChanged += (o, e) => seen.Add(e);
        // An UPD_CHANGED update at index 1 must arrive as exactly one Replace starting at index 1.
        var update = new DATA_HANDLER_UPDATE { reason = DATA_UPDATE_REASON.UPD_CHANGED, index = 1, count = -1 };
        Assert.Equal(1, Service<del_DataBoundSendChanged>("DataBoundSendChanged")(null, ws.Interfaces, h, &update));
        var args = (NotifyCollectionChangedEventArgs)Assert.Single(seen);
        Assert.Equal(NotifyCollectionChangedAction.Replace, args.Action);
        Assert.Equal(1, args.NewStartingIndex);
    }

    [Fact]
    public void NamespaceCachesAPropertyUntilItIsMarkedChanged()
    {
        ws.Set("Cfg.Width", 3);
        ws.Set("Cfg.Title", "box");
        tagGCHANDLE* h = Bind("Cfg", null, 2, new[] { "Width", "Title" });
        object ns = BridgeModule.GetSavedObject(h);
        PropertyDescriptor width = TypeDescriptor.GetProperties(ns)["Width"];
        Assert.Equal(3, width.GetValue(ns));
        // The property keeps its cached 3 after the workspace changes; only the update naming
        // Width, with index -1, makes it read 4.
        ws.Set("Cfg.Width", 4);
        Assert.Equal(3, width.GetValue(ns));
        fixed (char* name = "Width")
        {
            var update = new DATA_HANDLER_UPDATE { reason = DATA_UPDATE_REASON.UPD_CHANGED, index = -1, count = -1, name = name };
            Service<del_DataBoundSendChanged>("DataBoundSendChanged")(null, ws.Interfaces, h, &update);
        }
        Assert.Equal(4, width.GetValue(ns));
        // Writing through the descriptor reaches the workspace variable at once.
        TypeDescriptor.GetProperties(ns)["Title"].SetValue(ns, "lid");
        Assert.Equal("lid", ws.Get("Cfg.Title", null));
    }

    [Fact]
    public void ElementChangedReachesTheNearestSubscribedParentWithThePath()
    {
        tagGCHANDLE* outer = Bind("Outer", new object[] { 1 });
        // Inner is bound with Outer as its parent handle.
        var inner = (DataBoundListHandler)BridgeModule.GetSavedObject(Bind("Inner", new object[] { 2 }, 0, null, outer));
        var seen = new ArrayList();
        ((DataBoundHandler)BridgeModule.GetSavedObject(outer)).ElementChanged += (o, e) => seen.Add(e);
        inner.Add(3);
        // Adding 3 to [2] puts it at index 1; the path lists the changed variable first, then its
        // parent.
        var args = (ElementChangedEventArgs)Assert.Single(seen);
        Assert.Equal(new object[] { "Inner", "Outer" }, args.Path);
        Assert.Equal(new[] { 1 }, args.Indices);
    }

    [Fact]
    public void DeepItemArrayTurnsANestedCollectionIntoAMatrix()
    {
        object inner = BridgeModule.GetSavedObject(Bind("Cells", new object[,] { { 1, 2 }, { 3, 4 } }, 1));
        // Sheet is a 1 by 2 matrix whose second cell holds the Cells handler itself;
        // ItemArray(true) replaces it with the 2 by 2 matrix of Cells.
        var rows = (IList)BridgeModule.GetSavedObject(Bind("Sheet", new object[,] { { "a", inner } }, 1, new[] { "Label", "Cells" }));
        var row = (ITelsalinRow)rows[0];
        object[] deep = row.ItemArray(true);
        Assert.Equal("a", deep[0]);
        Assert.Equal(new object[,] { { 1, 2 }, { 3, 4 } }, deep[1]);
        TypeDescriptor.GetProperties(row)["Label"].SetValue(row, "b");
        Assert.Equal("b", ((object[,])ws.Get("Sheet", typeof(object[,])))[0, 0]);
    }

    [Fact]
    public void ContainerKeepsItsControlItsOwnSize()
    {
        var inner = new Button { Left = 5, Top = 7 };
        var container = new TelsalinControlContainer(inner);
        container.Size = new System.Drawing.Size(210, 45);
        // Resizing the container resizes the Button to match and moves it from 5,7 to the corner.
        Assert.Equal(container.Size, inner.Size);
        Assert.Equal(new System.Drawing.Point(0, 0), inner.Location);
    }
}

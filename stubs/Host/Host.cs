// Stand-in for the APL interpreter's side of the bridge's service table. The interpreter can't be
// had here; this program does its part and no more: it takes the interface block of a workspace of
// the interpreter stand-in, reads the table at AppDomainThunksImplementation.Thunks, calls services
// through its function pointers with pockets it builds, and prints what comes back.
using System;
using System.Linq;
using System.Runtime.InteropServices;
using BRIDGE;
using Telsalin;

public static unsafe class Host
{
    static sTelsalinInterfaces* s = TelsalinInterpreter.Default.Load("host").Interfaces;

    /// <summary>
    /// The service in the table's slot for the tagDelegates field of that name.
    /// </summary>
    public static T Service<T>(string name) where T : class
    {
        int slot = Array.FindIndex(typeof(tagDelegates).GetFields(), f => f.Name == name);
        return (T)(object)Marshal.GetDelegateForFunctionPointer(((IntPtr*)AppDomainThunksImplementation.Thunks)[slot], typeof(T));
    }

    public static LOCALP* Slot(object value = null)
    {
        var lp = (LOCALP*)Marshal.AllocHGlobal(sizeof(LOCALP));
        *lp = new LOCALP();
        if (value != null)
            BridgeModule.ObjectToPock(s, value, lp);
        return lp;
    }

    static object Value(LOCALP* lp)
    {
        object v = BridgeModule.PockToType(s, *(Pocket**)lp, -1, null);
        return v is Array ? string.Join(" ", (object[])BridgeModule.PockToType(s, *(Pocket**)lp, -1, typeof(object[]))) : v;
    }

    static string Error(tagGCHANDLE* exception)
    {
        return ((Exception)BridgeModule.GetSavedObject(exception)).Message;
    }

    static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "binding")
        {
            Binding();
            return;
        }
        fixed (char* names = "System.Xml, System.Drawing", sb = "System.Text.StringBuilder", missing = "System.Text.NoSuchBuilder",
            append = "Append", insert = "Insert", length = "Length", maxValue = "MaxValue", intType = "System.Int32", nope = "Appendix")
        {
            tagGCHANDLE* ac = Service<del_LoadAssemblies>("LoadAssemblies")(null, s, null, null, names);
            Console.WriteLine("assemblies loaded: {0}", ac != null);

            tagGCHANDLE* type;
            Service<del_IsType>("IsType")(null, s, ac, sb, &type);
            Console.WriteLine("type found: {0}", BridgeModule.GetSavedObject(type));

            tagGCHANDLE* obj = Service<del_Load>("Load")(null, s, ac, null, type, Slot("Hello"));
            var call = new ExecuteMethodArgs { handle = obj, name = append, args = Slot(", world"), result = Slot() };
            Service<del_ExecuteMethod>("ExecuteMethod")(null, s, &call);
            call.name = insert;
            call.args = Slot(new object[] { 0, ">> " });
            Service<del_ExecuteMethod>("ExecuteMethod")(null, s, &call);
            LOCALP* text = Slot();
            Service<del_doToString>("doToString")(null, s, obj, null, text);
            Console.WriteLine("new StringBuilder(\"Hello\"), Append, Insert(0, \">> \"): {0}", Value(text));

            var prop = new AccessPropertyArgs { handle = obj, name = length, value = Slot() };
            Service<del_GetProperty>("GetProperty")(null, s, &prop);
            Console.WriteLine("Length: {0}", Value(prop.value));
            prop.value = Slot(8);
            Service<del_SetProperty>("SetProperty")(null, s, &prop);
            Service<del_doToString>("doToString")(null, s, obj, null, text);
            Console.WriteLine("Length set to 8: {0}", Value(text));

            tagGCHANDLE* intHandle;
            Service<del_IsType>("IsType")(null, s, ac, intType, &intHandle);
            int fnsyn;
            tagGCHANDLE* field;
            Service<del_IsMember>("IsMember")(null, s, null, intHandle, maxValue, &fnsyn, &field, 0);
            LOCALP* max = Slot();
            Service<del_GetField>("GetField")(null, s, null, field, max);
            Console.WriteLine("Int32.MaxValue field: {0}", Value(max));

            Console.WriteLine("load of an unknown type gives a handle: {0}", Service<del_Load>("Load")(null, s, ac, missing, null, Slot()) != null);
            call.name = nope;
            call.exception = null;
            int ok = Service<del_ExecuteMethod>("ExecuteMethod")(null, s, &call);
            Console.WriteLine("call of an unknown method: {0}, {1}", ok, Error(call.exception));

            // an APL function handles a .NET event
            var list = new System.Collections.ObjectModel.ObservableCollection<int>();
            var events = new System.Collections.Hashtable();
            fixed (byte* changed = System.Text.Encoding.ASCII.GetBytes("CollectionChanged\0"), onChanged = System.Text.Encoding.ASCII.GetBytes("OnChanged\0"))
                Service<del_SetEventHandlerWeak>("SetEventHandlerWeak")(null, s, BridgeModule.SaveObject(list), -1, BridgeModule.SaveObject(events), new WEAK_REFERENCE(), new WEAK_REFERENCE(), changed, onChanged);
            list.Add(3);
            list.Add(1);
            list.Add(2);

            // an exception made in APL, its message read back
            fixed (char* message = "DOMAIN ERROR", stack = "Convert[3]", cp = new char[64])
            {
                tagGCHANDLE* e = Service<del_CreateTelsalinException>("CreateTelsalinException")(null, s, 11, message, stack, null, null);
                Service<del_GetExceptionMessage>("GetExceptionMessage")(null, s, e, cp, 2, 64);
                Console.WriteLine("exception message: {0}", new string(cp));
            }

            // the collection enumerated
            tagGCHANDLE* en = Service<del_EnumeratorCreate>("EnumeratorCreate")(null, s, BridgeModule.SaveObject(list));
            LOCALP* item = Slot();
            Console.Write("enumerated:");
            while (Service<del_EnumeratorGetNext>("EnumeratorGetNext")(null, s, en, item) != 0)
                Console.Write(" {0}", Value(item));
            Console.WriteLine();

            // an array of objects sorted by their operators
            var times = new[] { TimeSpan.FromHours(3), TimeSpan.FromHours(1), TimeSpan.FromHours(2) };
            tagGCHANDLE** handles = stackalloc tagGCHANDLE*[3];
            for (int i = 0; i < 3; i++)
                handles[i] = BridgeModule.SaveObject(times[i]);
            Service<del_SortRefArray>("SortRefArray")(null, s, handles, 3, 1);
            Console.WriteLine("sorted: {0} {1} {2}", BridgeModule.GetSavedObject(handles[0]), BridgeModule.GetSavedObject(handles[1]), BridgeModule.GetSavedObject(handles[2]));
        }

        // a class of the workspace exported to an assembly file, then loaded and used
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "HostExport.dll");
        fixed (char* name = "HostExport", path = file, counter = "Demo.Counter", twice = "Twice", start = "Start", count = "Count")
        {
            var wi = new WORKSPACEINFO { name = name, file = path };
            tagGCHANDLE* hws = Service<del_NewWorkspace>("NewWorkspace")(null, s, &wi, 1);
            var ni = new NAMESPACEINFO { name = counter };
            tagGCHANDLE* hns = Service<del_NewNamespace>("NewNamespace")(null, s, hws, &ni);
            Service<del_EmitFunction>("EmitFunction")(null, s, hws, hns, twice, Slot(new object[] { "System.Int32", "System.Int32" }));
            var fi = new NETFIELDINFO { name = start, type = Slot("System.Int32"), flags = 4 };
            Service<del_EmitField>("EmitField")(null, s, hws, hns, &fi);
            fi = new NETFIELDINFO { name = count, type = Slot("System.Int32"), flags = 2 };
            Service<del_EmitField>("EmitField")(null, s, hws, hns, &fi);
            Service<del_EmitEvent>("EmitEvent")(null, s, hws, hns, Slot(new object[] { "Changed", "System.EventHandler" }));
            Service<del_FinalizeNamespace>("FinalizeNamespace")(null, s, hns, &ni);
            Service<del_FinalizeWorkspace>("FinalizeWorkspace")(null, s, hws, &wi);
        }
        Type exported = System.Reflection.Assembly.LoadFrom(file).GetType("Demo.Counter");
        object c = Activator.CreateInstance(exported);
        Console.WriteLine("exported {0} from {1}: Start {2}, Twice(21) {3}", exported, exported.Assembly.Location, exported.GetField("Start").GetValue(c), exported.GetMethod("Twice").Invoke(c, new object[] { 21 }));
        exported.GetProperty("Count").SetValue(c, 5);
        Console.WriteLine("Count set to 5 reads {0}; event {1}", exported.GetProperty("Count").GetValue(c), exported.GetEvent("Changed").Name);
        long disposed = Diagnostics.DisposeCount;
        ((IDisposable)c).Dispose();
        Console.WriteLine("disposed: {0}", Diagnostics.DisposeCount - disposed);
    }

    /// <summary>
    /// Binds a vector variable of the workspace to a ListBox and a matrix to a DataGridView, changes
    /// each from a side, and hosts a control in a TelsalinControlContainer. Needs a display (Xvfb).
    /// </summary>
    static void Binding()
    {
        var ws = TelsalinInterpreter.Default.Load("host");
        ws.Set("Names", new object[] { "Ann", "Bob", "Cy" });
        ws.Set("Scores", new object[,] { { "Ann", 10 }, { "Bob", 20 } });
        tagGCHANDLE* names, scores;
        int token;
        fixed (char* n = "Names", sc = "Scores")
        {
            var info = new DATA_HANDLER_INFO { id = ws.Bind("Names", out token), name = n };
            info.token = token;
            Service<del_NewDataBoundHandler>("NewDataBoundHandler")(null, s, &info);
            names = info.handler;
            info = new DATA_HANDLER_INFO { id = ws.Bind("Scores", out token), name = sc, kind = 1, columns = Slot(new object[] { "Name", "Score" }) };
            info.token = token;
            Service<del_NewDataBoundHandler>("NewDataBoundHandler")(null, s, &info);
            scores = info.handler;
        }
        var list = (System.ComponentModel.IBindingList)BridgeModule.GetSavedObject(names);
        int changes = 0;
        list.ListChanged += (o, e) => changes++;
        var form = new System.Windows.Forms.Form { Width = 500, Height = 400 };
        var box = new System.Windows.Forms.ListBox { DataSource = list, Top = 0, Height = 80 };
        var grid = new System.Windows.Forms.DataGridView { DataSource = BridgeModule.GetSavedObject(scores), Top = 90, Width = 300, Height = 120 };
        tagGCHANDLE* button;
        tagGCHANDLE* container;
        fixed (char* type = "System.Windows.Forms.Button")
            container = Service<del_NetControlLoad>("NetControlLoad")(null, s, null, type, Slot(), &button);
        var holder = (System.Windows.Forms.Control)BridgeModule.GetSavedObject(container);
        holder.Top = 220;
        form.Controls.AddRange(new[] { box, grid, holder });
        form.Show();
        System.Windows.Forms.Application.DoEvents();
        Console.WriteLine("ListBox shows: {0}", string.Join(", ", box.Items.Cast<object>()));
        Console.WriteLine("DataGridView shows: {0}", Grid(grid));

        list[1] = "Bea";
        Console.WriteLine("ListBox item 1 set to Bea; the APL variable Names is now: {0}", string.Join(", ", (object[])ws.Get("Names", typeof(object[]))));

        grid.Rows[0].Cells[1].Value = 15;
        var m = (object[,])ws.Get("Scores", typeof(object[,]));
        Console.WriteLine("DataGridView cell [0,1] set to 15; the APL variable Scores is now: {0} {1}; {2} {3}", m[0, 0], m[0, 1], m[1, 0], m[1, 1]);

        ws.Set("Names", new object[] { "Ann", "Bea", "Dan" });
        var update = new DATA_HANDLER_UPDATE { reason = DATA_UPDATE_REASON.UPD_CHANGED, index = -1, count = -1 };
        Service<del_DataBoundSendChanged>("DataBoundSendChanged")(null, s, names, &update);
        ws.Set("Scores", new object[,] { { "Ann", 15 }, { "Bob", 25 } });
        update.index = 1;
        Service<del_DataBoundSendChanged>("DataBoundSendChanged")(null, s, scores, &update);
        System.Windows.Forms.Application.DoEvents();
        Console.WriteLine("APL assigned Names ({0} ListChanged); ListBox shows: {1}", changes, string.Join(", ", box.Items.Cast<object>()));
        Console.WriteLine("APL set Scores[2;2] to 25; DataGridView shows: {0}", Grid(grid));

        holder.Size = new System.Drawing.Size(240, 60);
        var inner = (System.Windows.Forms.Control)BridgeModule.GetSavedObject(button);
        Console.WriteLine("container {0} holds {1} of size {2}", holder.Size, inner.GetType().Name, inner.Size);
        form.Close();
    }

    static string Grid(System.Windows.Forms.DataGridView grid)
    {
        return string.Join("; ", grid.Rows.Cast<System.Windows.Forms.DataGridViewRow>().Where(r => !r.IsNewRow)
            .Select(r => string.Join(" ", r.Cells.Cast<System.Windows.Forms.DataGridViewCell>().Select(c => c.Value))));
    }
}

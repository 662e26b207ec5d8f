using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Telsalin;
using Telsalin.Data;
using Telsalin.Interpreter;

/// <summary>
/// Data binding of APL variables, answered from the interpreter's data index, and hosting of .NET
/// controls.
/// </summary>
internal static unsafe partial class BridgeModule
{
	internal static sTelsalinInterfaces* LoadDataLibrary(string ws, string data)
	{
		// Loads workspace ws into the default interpreter and gives its interface table.
		return TelsalinInterpreter.Default.Load(ws).Interfaces;
	}

	/// <summary>
	/// The variable that id names, or with a name the member of the namespace that id names.
	/// </summary>
	static string Variable(Workspace ws, Workspace.DataEntry e, string name)
	{
		// For example, entry variable "ns" and name "Total" give "ns.Total", unless "ns" is itself
		// a workspace variable.
		return name == null || ws.Variables.ContainsKey(e.Variable) ? e.Variable : e.Variable + "." + name;
	}

	/// <summary>
	/// An array gives its elements, any other non-null value one item, and null none.
	/// </summary>
	static List<object> Items(Workspace ws, string v)
	{
		object o = ws.Get(v, null);
		var items = new List<object>();
		var a = o as Array;
		if (a != null)
		{
			foreach (object x in a)
				items.Add(x);
		}
		else if (o != null)
			items.Add(o);
		return items;
	}

	/// <summary>
	/// A bound namespace reference is stored as its variable's value, not as the reference object.
	/// </summary>
	static object Plain(Workspace ws, object value)
	{
		var r = value as DataBoundNamespaceReference;
		return r == null ? value : ws.Get(ws.Entry(r._id, r._token).Variable, null);
	}

	static int Count(Workspace ws, string v)
	{
		var a = ws.Get(v, null) as Array;
		if (a == null)
			return 0;
		// A matrix counts its rows: a 3×4 matrix gives 3. Other arrays count every element.
		return a.Rank == 2 ? a.GetLength(0) : a.Length;
	}

	/// <summary>
	/// The bind actions on a whole variable or an item of it: 0 get, 1 add, 2 remove, 3 set,
	/// 4 index of, 5 copy from; 12 a handler for the variable name, 13 a delegate of type t for the
	/// function name.
	/// </summary>
	internal static int SyncDoDataBind(sTelsalinInterfaces* sdyalog, int action, ref int id, ref int token, string name, int index, int n, Type t, ref object value)
	{
		Workspace ws = Workspace.From(sdyalog);
		if (action == DATA_HANDLER_INFO.TYPE_XML_COLLECTION)
		{
			int tok, bound = ws.Bind(name, out tok);
			var a = ws.Get(name, null) as Array;
			// A rank-2 value gets a matrix handler (kind 1), anything else a list handler (kind
			// 0).
			value = NewHandler(sdyalog, bound, tok, a != null && a.Rank == 2 ? 1 : 0, null, name, null);
			return 1;
		}
		if (action == DATA_HANDLER_INFO.TYPE_GET_DELEGATE)
		{
			value = CallbackDelegate(t, new AplCallback(ws, name, -1));
			return 1;
		}
		Workspace.DataEntry e = ws.Entry(id, token);
		string v = Variable(ws, e, name);
		List<object> items;
		switch (action)
		{
			case 0:
				// A negative index reads the whole variable as t. For a matrix, a row object over
				// the entry's first handler is read.
				if (index < 0)
					value = ws.Get(v, t);
				else if (e.RowType != null)
					value = Row(e, index);
				else
					value = Items(ws, v)[index];
				return 1;
			case 1:
				items = Items(ws, v);
				// -1 appends. The result is the position the item went to; an index past the end
				// throws.
				int at = index < 0 ? items.Count : index;
				items.Insert(at, Plain(ws, value));
				ws.Set(v, items.ToArray());
				return at;
			case 2:
				items = Items(ws, v);
				// A negative index removes by value. A value not found, or an index out of range,
				// gives -1 and changes nothing.
				int gone = index >= 0 ? index : items.IndexOf(value);
				if (gone < 0 || gone >= items.Count)
					return -1;
				items.RemoveAt(gone);
				ws.Set(v, items.ToArray());
				return gone;
			case 3:
				if (index < 0)
				{
					ws.Set(v, Plain(ws, value));
					// Setting the whole variable returns its new item count.
					return Count(ws, v);
				}
				items = Items(ws, v);
				items[index] = Plain(ws, value);
				ws.Set(v, items.ToArray());
				return 1;
			case 4:
				// -1 when the value is absent.
				return Items(ws, v).IndexOf(value);
			case 5:
				e.Handlers.Add(value);
				return 1;
		}
		throw new ArgumentException("Unknown data binding action " + action);
	}

	/// <summary>
	/// The bind actions on the rows and cells of a matrix: 8 get cell, 9 set cell (pick is the row
	/// and column), 10 remove row, 11 add row (at the end for -1).
	/// </summary>
	internal static int SyncDoDataBind(sTelsalinInterfaces* sdyalog, int action, ref int id, ref int token, int row, int* pick, int npick, Type t, ref object value)
	{
		Workspace ws = Workspace.From(sdyalog);
		Workspace.DataEntry e = ws.Entry(id, token);
		var m = (object[,])ws.Get(e.Variable, typeof(object[,]));
		int rows = m.GetLength(0), cols = m.GetLength(1);
		switch (action)
		{
			case 8:
				// pick[0] is the row and pick[1] the column, both zero-based.
				value = ConvertTo(m[pick[0], pick[1]], t);
				return 1;
			case 9:
				m[pick[0], pick[1]] = value;
				ws.Set(e.Variable, m);
				return 1;
			case 10:
			case 11:
				int at = row;
				if (action == 11 && row < 0)
					at = rows;
				// An add may go at 0 to rows, a remove at 0 to rows-1; anything else gives -1 and
				// changes nothing.
				if (at < 0 || at > rows || action == 10 && at == rows)
					return -1;
				// Row i of the new matrix is row from of m, or the added row.
				var r = new object[action == 10 ? rows - 1 : rows + 1, cols];
				for (int i = 0; i < r.GetLength(0); i++)
				{
					int from = i;
					if (i >= at)
						from = action == 10 ? i + 1 : i - 1;
					for (int k = 0; k < cols; k++)
					{
						if (action == 11 && i == at)
							r[i, k] = ((object[])value)[k];
						else
							r[i, k] = m[from, k];
					}
				}
				ws.Set(e.Variable, r);
				// A remove returns 0, an add the position of the new row.
				if (action == 10)
					return 0;
				return at;
		}
		throw new ArgumentException("Unknown data binding action " + action);
	}

	static TelsalinDataObservableRow Row(Workspace.DataEntry e, int index)
	{
		// RowType must have a public parameterless constructor.
		var row = (TelsalinDataObservableRow)Activator.CreateInstance(e.RowType);
		row.RowInit((ITelsalinCollection)e.Handlers[0], index);
		return row;
	}

	internal static int _NewDataBoundHandler(sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info)
	{
		// Columns are null when none are given; NewHandler then names them for a matrix.
		string[] columns = info->columns == null ? null : (string[])PockToType(sdyalog, *(Pocket**)info->columns, -1, typeof(string[]));
		info->handler = SaveObject(NewHandler(sdyalog, info->id, info->token, info->kind, columns, new string(info->name), info->parent));
		return 1;
	}

	static DataBoundHandler NewHandler(sTelsalinInterfaces* sdyalog, int id, int token, int kind, string[] columns, string name, tagGCHANDLE* parent)
	{
		Workspace ws = Workspace.From(sdyalog);
		Workspace.DataEntry e = ws.Entry(id, token);
		if (kind == 1 && columns == null)
		{
			// Default names are Column1 to ColumnN: 3 columns give Column1, Column2, Column3.
			columns = new string[((Array)ws.Get(e.Variable, null)).GetLength(1)];
			for (int i = 0; i < columns.Length; i++)
				columns[i] = "Column" + (i + 1);
		}
		DataBoundHandler h;
		// kind 2 is a namespace, kind 1 a matrix, any other a list.
		if (kind == 2)
			h = (DataBoundHandler)Activator.CreateInstance(DataType(TelsalinDatabindAssembly.GetNSAssembly(), typeof(DataBoundNamespace), columns, null));
		else
		{
			e.RowType = kind == 1 ? DataType(TelsalinDatabindAssembly.GetRowAssembly(), typeof(TelsalinDataObservableRow), columns, null) : null;
			// A list's handler type is the same for every list; a matrix's describes its own rows.
			Type handlerType;
			if (e.RowType != null)
				handlerType = DataType(TelsalinDatabindAssembly.GetHandlerAssembly(), typeof(DataBoundListHandler), null, e.RowType);
			else
			{
				if (listHandlerType == null)
					listHandlerType = DataType(TelsalinDatabindAssembly.GetHandlerAssembly(), typeof(DataBoundListHandler), null, null);
				handlerType = listHandlerType;
			}
			h = (DataBoundHandler)Activator.CreateInstance(handlerType);
		}
		// A namespace handler starts with a count of 0.
		h.HandlerInit(sdyalog, parent, id, token, kind == 2 ? 0 : Count(ws, e.Variable), columns == null ? 0 : columns.Length, name);
		e.Handlers.Add(h);
		return h;
	}

	/// <summary>
	/// One dynamic module per assembly builder, made on first use.
	/// </summary>
	static readonly Dictionary<AssemblyBuilder, ModuleBuilder> modules = new Dictionary<AssemblyBuilder, ModuleBuilder>();
	static int dataTypes;
	static Type listHandlerType;

	/// <summary>
	/// A type built in one of TelsalinDatabindAssembly's assemblies: a row or a namespace with a
	/// property for each column (read through GetItem, and for a namespace written through SetItem),
	/// or a list handler that is an ITelsalinCollection and, for a matrix, describes its rows.
	/// </summary>
	static Type DataType(AssemblyBuilder ab, Type parent, string[] columns, Type rowType)
	{
		ModuleBuilder mb;
		lock (modules)
		{
			if (!modules.TryGetValue(ab, out mb))
				modules[ab] = mb = ab.DefineDynamicModule(ab.GetName().Name);
			// The counter is shared by all assemblies, so the third type made from
			// DataBoundListHandler is named DataBoundListHandler3.
			dataTypes++;
		}
		TypeBuilder tb = mb.DefineType(parent.Name + dataTypes, TypeAttributes.Public, parent, new[] { typeof(ITelsalinCollection) });
		const MethodAttributes accessor = MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
		ILGenerator IL;
		if (rowType != null)
		{
			// Binding sees the row type's column properties through TypeDescriptor.
			IL = tb.DefineMethod("GetItemProperties", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(PropertyDescriptorCollection), new[] { typeof(PropertyDescriptor[]) }).GetILGenerator();
			IL.Emit(OpCodes.Ldtoken, rowType);
			IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
			IL.Emit(OpCodes.Call, typeof(TypeDescriptor).GetMethod("GetProperties", new[] { typeof(Type) }));
			IL.Emit(OpCodes.Ret);
		}
		FieldBuilder props = null;
		if (columns != null)
		{
			// The descriptor is stored only after CreateType, because a static field of the
			// created type can only be set then.
			props = tb.DefineField("$props", typeof(TelsalinRowPropertyDescriptor), FieldAttributes.Public | FieldAttributes.Static);
			IL = tb.DefineMethod("MyProperties", MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig, typeof(TelsalinRowPropertyDescriptor), Type.EmptyTypes).GetILGenerator();
			IL.Emit(OpCodes.Ldsfld, props);
			IL.Emit(OpCodes.Ret);
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (int col = 0; col < columns.Length; col++)
			{
				PropertyBuilder pb = tb.DefineProperty(columns[col], System.Reflection.PropertyAttributes.None, typeof(object), null);
				MethodBuilder get = tb.DefineMethod("get_" + columns[col], accessor, typeof(object), Type.EmptyTypes);
				IL = get.GetILGenerator();
				IL.Emit(OpCodes.Ldarg_0);
				// The getter calls this.GetItem(col, columnName, typeof(object)).
				IL.Emit(OpCodes.Ldc_I4, col);
				IL.Emit(OpCodes.Ldstr, columns[col]);
				IL.Emit(OpCodes.Ldtoken, typeof(object));
				IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
				IL.Emit(OpCodes.Call, parent.GetMethod("GetItem", flags));
				IL.Emit(OpCodes.Ret);
				pb.SetGetMethod(get);
				// Only a parent that declares SetItem itself gets setters.
				MethodInfo setItem = parent.GetMethod("SetItem", flags);
				if (setItem != null)
				{
					MethodBuilder set = tb.DefineMethod("set_" + columns[col], accessor, null, new[] { typeof(object) });
					IL = set.GetILGenerator();
					IL.Emit(OpCodes.Ldarg_0);
					IL.Emit(OpCodes.Ldc_I4, col);
					IL.Emit(OpCodes.Ldstr, columns[col]);
					IL.Emit(OpCodes.Ldarg_1);
					IL.Emit(OpCodes.Call, setItem);
					IL.Emit(OpCodes.Ret);
					pb.SetSetMethod(set);
				}
			}
		}
		Type t = tb.CreateType();
		if (columns != null)
		{
			var descriptor = new TelsalinRowPropertyDescriptor();
			descriptor._prop_names = columns;
			descriptor._prop_types = new Type[columns.Length];
			for (int col = 0; col < columns.Length; col++)
				descriptor._prop_types[col] = typeof(object);
			t.GetField("$props").SetValue(null, descriptor);
		}
		return t;
	}

	/// <summary>
	/// The interpreter tells the handler that its variable changed.
	/// </summary>
	internal static int _DataBoundSendChanged(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, DATA_HANDLER_UPDATE* info)
	{
		var handler = (DataBoundHandler)GetSavedObject(h);
		string name = info->name == null ? null : new string(info->name);
		// A negative count leaves the handler's count unchanged. OnChanged runs before
		// InnerChanged.
		if (info->count >= 0)
			handler.SetCount(info->reason, info->count);
		handler.OnChanged(info->reason, info->index, name);
		handler.InnerChanged(info->reason, info->index, name);
		return 1;
	}

	/// <summary>
	/// Fills the DataTable with the rows of the matrix in data, adding columns it lacks.
	/// </summary>
	internal static int _SetDataTableContents(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, LOCALP* data, LOCALP* flags)
	{
		var table = (DataTable)GetSavedObject(h);
		var m = (object[,])PockToType(sdyalog, *(Pocket**)data, -1, typeof(object[,]));
		// Missing columns are added, but surplus ones are never removed. All rows are replaced.
		while (table.Columns.Count < m.GetLength(1))
			table.Columns.Add();
		table.Rows.Clear();
		for (int i = 0; i < m.GetLength(0); i++)
		{
			var cells = new object[m.GetLength(1)];
			for (int k = 0; k < cells.Length; k++)
				cells[k] = m[i, k];
			table.Rows.Add(cells);
		}
		return m.GetLength(0);
	}

	internal static int _GetDataTableContents(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, LOCALP* data, LOCALP* flags)
	{
		var table = (DataTable)GetSavedObject(h);
		var m = new object[table.Rows.Count, table.Columns.Count];
		for (int i = 0; i < m.GetLength(0); i++)
			for (int k = 0; k < m.GetLength(1); k++)
				m[i, k] = table.Rows[i][k] is DBNull ? null : table.Rows[i][k];
		ObjectToPock(sdyalog, m, data);
		return m.GetLength(0);
	}

	// controls

	/// <summary>
	/// Makes the control and a TelsalinControlContainer that holds it; inner receives the control.
	/// </summary>
	internal static tagGCHANDLE* _NetControlLoad(sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, LOCALP* args, tagGCHANDLE** inner)
	{
		tagGCHANDLE* h = _Load(sdyalog, ac, name, null, args, 0);
		// On failure, inner is left untouched.
		if (h == null)
			return null;
		*inner = h;
		return SaveObject(new TelsalinControlContainer((Control)GetSavedObject(h)));
	}

	internal static int _NetControlGetIUnknown(sTelsalinInterfaces* sdyalog, tagGCHANDLE* h, IUnknown** ptr)
	{
		try
		{
			*ptr = (IUnknown*)Marshal.GetIUnknownForObject(GetSavedObject(h));
			return 1;
		}
		catch (Exception e)
		{
			return Fail(e, null);
		}
	}

	internal static long WinFormsGetControlHandle(object o)
	{
		// Reading Handle creates the window handle if the control has none yet.
		return ((Control)o).Handle.ToInt64();
	}

	internal static void WinForms_Init()
	{
		// Takes effect only for controls created after this call.
		Application.EnableVisualStyles();
	}
}

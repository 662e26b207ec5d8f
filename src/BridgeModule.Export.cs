using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Telsalin;

/// <summary>
/// The services that turn a workspace into a .NET assembly: NewWorkspace, then for each class
/// NewNamespace, its functions, fields and events, and FinalizeNamespace, then FinalizeWorkspace.
/// </summary>
internal static unsafe partial class BridgeModule
{
	internal static tagGCHANDLE* _NewWorkspace(sTelsalinInterfaces* sdyalog, WORKSPACEINFO* info, long ptrs)
	{
		var tw = new TelsalinWorkspace();
		tw.sdyalog = sdyalog;
		tw._ptrs = ptrs;
		tw._flags = info->flags;
		tw._NamespaceDictionary = new Hashtable();
		// A full path, so the directory and file name taken from it below agree.
		tw._File = info->file == null ? null : Path.GetFullPath(new string(info->file));
		if (info->verinfo != null && *(Pocket**)info->verinfo != null)
		{
			// verinfo is a two-column matrix of name/value pairs whose cells must be strings.
			object[,] rows = (object[,])PockToType(sdyalog, *(Pocket**)info->verinfo, -1, typeof(object[,]));
			tw._verInfo = new string[rows.GetLength(0), 2];
			for (int i = 0; i < rows.GetLength(0); i++)
			{
				tw._verInfo[i, 0] = (string)rows[i, 0];
				tw._verInfo[i, 1] = (string)rows[i, 1];
			}
		}
		tw._AssemblyName = new AssemblyName(new string(info->name));
		tw.AddAssemblyNameVersion();
		// With a file the assembly can be saved in its directory; without one it exists only in
		// memory.
		tw._AssemblyBuilder = tw._File == null
			? AppDomain.CurrentDomain.DefineDynamicAssembly(tw._AssemblyName, AssemblyBuilderAccess.Run)
			: AppDomain.CurrentDomain.DefineDynamicAssembly(tw._AssemblyName, AssemblyBuilderAccess.RunAndSave, Path.GetDirectoryName(tw._File));
		tw._ModuleBuilder = tw._File == null
			? tw._AssemblyBuilder.DefineDynamicModule(tw._AssemblyName.Name)
			: tw._AssemblyBuilder.DefineDynamicModule(tw._AssemblyName.Name, Path.GetFileName(tw._File));
		tw.AddTelsalinDebugAttribute(info->debug);
		tw.AddIsolationAttribute(info->isolation);
		if (info->wsid != null)
			tw.AddWorkspaceResource(info->wsid);
		tw.EmitBridgeLoader();
		return SaveObject(tw);
	}

	internal static tagGCHANDLE* _NewNamespace(tagGCHANDLE* hWS, NAMESPACEINFO* info)
	{
		var tw = (TelsalinWorkspace)GetSavedObject(hWS);
		var ns = new TelsalinNamespace(tw.sdyalog, info->ac);
		ns._AssemblyBuilder = tw._AssemblyBuilder;
		ns._LocalBridgeLoader = tw._LocalBridgeLoader;
		ns._ptrs = (int)tw._ptrs;
		ns._idxTemplate = info->idxTemplate;
		ns._debug = info->debug;
		ns._Name = new string(info->name);
		ns._nsr_flags = info->flags;
		ns._NamespaceDictionary = tw._NamespaceDictionary;
		ns._PropDictionary = new Hashtable();
		ns._InitializedInstanceFields = new ArrayList();
		ns._InitializedSharedFields = new ArrayList();
		ns._EventTypes = new ArrayList();
		var baseType = GetSavedObject(info->baseType) as Type;
		// Without a base type, the class derives from object.
		if (baseType == null)
			baseType = typeof(object);
		ns._TypeBuilder = tw._ModuleBuilder.DefineType(ns._Name, TypeAttributes.Public | TypeAttributes.Class, baseType);
		ns._StaticToTelsalinField = ns._TypeBuilder.DefineField("$StaticToTelsalin", typeof(ToTelsalin), FieldAttributes.Private | FieldAttributes.Static);
		ns._InstanceToTelsalinField = ns._TypeBuilder.DefineField("$ToTelsalin", typeof(ToTelsalin), FieldAttributes.Private);
		ns._idxBuilder = ns._TypeBuilder.DefineField("$idx", typeof(int), FieldAttributes.Private);
		ns._disposedBuilder = ns._TypeBuilder.DefineField("$disposed", typeof(int), FieldAttributes.Private);
		ns.DefineIDXGetterFunction();
		ns.DefineFieldInitializers();
		tw._NamespaceDictionary[ns._Name] = ns;
		return SaveObject(ns);
	}

	static Type[] TypesOf(TelsalinNamespace ns, Pocket* names, int from, char* desc)
	{
		// from skips the leading elements: with from 1, a 3-element vector gives 2 types.
		var types = new Type[PockBound(names) - (ulong)from];
		for (int i = 0; i < types.Length; i++)
			types[i] = ns.GetActiveType(ns._NamespaceDictionary, ((Pocket**)PockData(names))[from + i], 0, typeof(object), desc, 1);
		return types;
	}

	/// <summary>
	/// A public method that calls the APL function name through the link. info is a nested vector
	/// of type names: the result's (empty for none), then the arguments'.
	/// </summary>
	internal static int _EmitFunction(tagGCHANDLE* ws, tagGCHANDLE* hns, char* name, LOCALP* info)
	{
		var ns = (TelsalinNamespace)GetSavedObject(hns);
		string n = new string(name);
		Pocket* p = *(Pocket**)info;
		// The first element is the result type; void when it is empty.
		Type result = ns.GetActiveType(ns._NamespaceDictionary, *(Pocket**)PockData(p), 0, typeof(void), name, 1);
		Type[] args = TypesOf(ns, p, 1, name);
		MethodBuilder fn = ns.TypeBuilder_DefineMethod(ns._TypeBuilder, n, result, args);
		ILGenerator IL = fn.GetILGenerator();
		ns.EmitToTelsalinFieldGetter(IL, 0);
		ns.EmitIDXGetterCall(IL);
		IL.Emit(OpCodes.Ldstr, n);
		// The pushes follow Invoke's parameters: link, index, name, argument array, result type.
		EmitArgumentArray(IL, args);
		IL.Emit(OpCodes.Ldtoken, result);
		IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
		IL.Emit(OpCodes.Call, typeof(ToTelsalin).GetMethod("Invoke"));
		// Invoke gives an object. void discards it; other types unbox it, or cast it for a
		// reference type.
		if (result == typeof(void))
			IL.Emit(OpCodes.Pop);
		else
			IL.Emit(OpCodes.Unbox_Any, result);
		IL.Emit(OpCodes.Ret);
		return 1;
	}

	/// <summary>
	/// A field, or for a triggered one a property whose value the interpreter keeps.
	/// </summary>
	internal static int _EmitField(tagGCHANDLE* ws, tagGCHANDLE* hns, NETFIELDINFO* fld)
	{
		var ns = (TelsalinNamespace)GetSavedObject(hns);
		string n = new string(fld->name);
		Type t = ns.GetActiveType(ns._NamespaceDictionary, *(Pocket**)fld->type, 0, typeof(object), fld->name, 1);
		// Flag bit 2 makes a triggered property, bit 1 a shared field, and bit 4 an initialised
		// field.
		if ((fld->flags & 2) != 0)
		{
			PropertyBuilder pb = ns._TypeBuilder.DefineProperty(n, PropertyAttributes.None, t, null);
			pb.SetGetMethod(ns.DefineTriggeredGetter(fld, n, t));
			pb.SetSetMethod(ns.DefineTriggeredSetter(fld, n, t));
			return 1;
		}
		bool shared = (fld->flags & 1) != 0;
		FieldBuilder fb = ns._TypeBuilder.DefineField(n, t, FieldAttributes.Public | (shared ? FieldAttributes.Static : 0));
		if ((fld->flags & 4) != 0)
			(shared ? ns._InitializedSharedFields : ns._InitializedInstanceFields).Add(fb);
		return 1;
	}

	/// <summary>
	/// A public event; ev is a nested vector of its name and its delegate type's name. Its
	/// handlers are kept in a field of the same name, which RaiseEvent calls.
	/// </summary>
	internal static int _EmitEvent(tagGCHANDLE* ws, tagGCHANDLE* hns, LOCALP* ev)
	{
		var ns = (TelsalinNamespace)GetSavedObject(hns);
		Pocket* p = *(Pocket**)ev;
		string n = PockToString(*(Pocket**)PockData(p));
		// The second element names the delegate type.
		Type t = TypesOf(ns, p, 1, null)[0];
		FieldBuilder handlers = ns._TypeBuilder.DefineField(n, t, FieldAttributes.Private);
		EventBuilder eb = ns._TypeBuilder.DefineEvent(n, EventAttributes.None, t);
		foreach (string accessor in new[] { "add", "remove" })
		{
			MethodBuilder m = ns._TypeBuilder.DefineMethod(accessor + "_" + n, MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, null, new[] { t });
			ILGenerator IL = m.GetILGenerator();
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldfld, handlers);
			IL.Emit(OpCodes.Ldarg_1);
			// Combine and Remove return Delegate, hence the cast. Remove leaves null after the
			// last handler goes.
			IL.Emit(OpCodes.Call, typeof(Delegate).GetMethod(accessor == "add" ? "Combine" : "Remove", new[] { typeof(Delegate), typeof(Delegate) }));
			IL.Emit(OpCodes.Castclass, t);
			IL.Emit(OpCodes.Stfld, handlers);
			IL.Emit(OpCodes.Ret);
			if (accessor == "add")
				eb.SetAddOnMethod(m);
			else
				eb.SetRemoveOnMethod(m);
		}
		ns._EventTypes.Add(t);
		return 1;
	}

	/// <summary>
	/// Adds what the class has not defined itself: a constructor, and one taking the interpreter to
	/// run in; a class constructor that links the class and initialises its shared fields; the field
	/// initialisers, Dispose and Finalize. Then creates the type.
	/// </summary>
	internal static int _FinalizeNamespace(tagGCHANDLE* h, NAMESPACEINFO* info)
	{
		var ns = (TelsalinNamespace)GetSavedObject(h);
		if (ns._HasConstructor == 0)
		{
			// With pointers, only a parameterless constructor is made; otherwise also one taking
			// the interpreter to run in.
			foreach (Type[] args in ns._ptrs != 0 ? new[] { Type.EmptyTypes } : new[] { Type.EmptyTypes, new[] { typeof(TelsalinInterpreter) } })
			{
				ILGenerator IL = ns.TypeBuilder_DefineConstructor(ns._TypeBuilder, args).GetILGenerator();
				ns.EmitBaseConstructor(ns._TypeBuilder, IL);
				ns.EmitConstructorBody(IL, args.Length == 0 ? -1 : 1);
				IL.Emit(OpCodes.Ret);
			}
		}
		if (ns._HasClassConstructor == 0)
		{
			ILGenerator IL = ns._TypeBuilder.DefineTypeInitializer().GetILGenerator();
			if (ns._ptrs != 0)
			{
				// The interpreter and pointer addresses are embedded as constants, so they hold
				// only in the process that built the type.
				IL.Emit(OpCodes.Ldc_I8, (long)ns.sdyalog);
				IL.Emit(OpCodes.Conv_I);
				IL.Emit(OpCodes.Ldc_I8, (long)ns._ptrs);
				IL.Emit(OpCodes.Conv_I);
				IL.Emit(OpCodes.Ldc_I4, ns._idxTemplate);
				IL.Emit(OpCodes.Ldc_I4, ns._debug);
				IL.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new[] { typeof(IntPtr), typeof(IntPtr), typeof(int), typeof(int) }));
			}
			else
			{
				// Without pointers, the link is found at run time from the assembly and class
				// names.
				IL.Emit(OpCodes.Call, typeof(Assembly).GetMethod("GetExecutingAssembly"));
				IL.Emit(OpCodes.Ldstr, ns._AssemblyBuilder.GetName().Name);
				IL.Emit(OpCodes.Ldstr, ns._Name);
				IL.Emit(OpCodes.Ldc_I4, ns._debug);
				IL.Emit(OpCodes.Ldtoken, ns._TypeBuilder);
				IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
				IL.Emit(OpCodes.Newobj, typeof(ToTelsalin).GetConstructor(new[] { typeof(Assembly), typeof(string), typeof(string), typeof(int), typeof(Type) }));
			}
			// The static link is stored before the shared fields are initialised.
			IL.Emit(OpCodes.Stsfld, ns._StaticToTelsalinField);
			IL.Emit(OpCodes.Call, ns._InitializeSharedFields);
			IL.Emit(OpCodes.Ret);
		}
		ns.DefineInstanceFieldInitializers();
		ns.DefineSharedFieldInitializers();
		ns.DefineFinalizers();
		// Runs last, because the type builder accepts no new members once the type is created.
		ns._TypeBuilder.CreateType();
		return 1;
	}

	/// <summary>
	/// Adds the version information and saves the assembly to its file, if it has one; gives the
	/// assembly.
	/// </summary>
	internal static tagGCHANDLE* _FinalizeWorkspace(tagGCHANDLE* h, WORKSPACEINFO* info)
	{
		var tw = (TelsalinWorkspace)GetSavedObject(h);
		if (tw._verInfo != null)
			tw.AddVersionAttributes();
		if (tw._File != null)
			tw._AssemblyBuilder.Save(Path.GetFileName(tw._File));
		return SaveObject(tw._AssemblyBuilder);
	}

	internal static object _GetTypeBuilder(tagGCHANDLE* h)
	{
		return ((TelsalinNamespace)GetSavedObject(h))._TypeBuilder;
	}

	/// <summary>
	/// Runs the base class's constructor that takes the arguments, on the object being made.
	/// </summary>
	internal static int _CallBaseConstructor(sTelsalinInterfaces* sdyalog, ExecuteMethodArgs* a)
	{
		try
		{
			object o, c;
			object[] conv;
			Type t = TypeOf(a->handle, a->type, out o);
			// Non-public constructors are also considered. conv receives the arguments converted
			// for the chosen one.
			ConstructorInfo ctor = Bind(t.BaseType.GetConstructors(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance), Arguments(sdyalog, a->args), out conv);
			if (ctor == null)
				throw new MissingMethodException("No constructor of " + t.BaseType + " takes these arguments");
			// Invoking with a target runs the constructor on the existing object instead of making
			// a new one.
			ctor.Invoke(o, conv);
			return 1;
		}
		catch (Exception e)
		{
			// The exception is reported through a->exception.
			return Fail(e, &a->exception);
		}
	}
}

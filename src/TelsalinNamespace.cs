/*
 * Generates, through Reflection.Emit, the plumbing of a dynamic type held in _TypeBuilder so that
 * its instances hand their work to a ToTelsalin object. The emitted constructor builds or picks
 * that object, keeps it in a static or an instance field, runs $InitializeInstanceFields, and
 * stores the int index returned by InstanceCreate. Triggered property accessors, field
 * initialisers, Dispose and Finalize all reach the same object through EmitToTelsalinFieldGetter,
 * and most pass that index along. DefineFieldInitializers and DefineIDXGetterFunction must run
 * before any IL that calls _InitializeInstanceFields or _get_idx is emitted, because
 * ILGenerator.Emit throws on a null method. The field-list methods emit ret, so each one must run
 * after its list is complete.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using Telsalin;

internal unsafe partial class TelsalinNamespace {
	/// <summary>
	/// Fields prefixed with an underscore and holding builders are shared by every emitting method
	/// below, so they must be assigned before the matching Emit helpers run.
	/// </summary>
	public bool and_interpreter;
	public TypeBuilder _TypeBuilder;
	public MethodBuilder _IDisposable_Dispose;
	public Hashtable _PropDictionary;
	public Hashtable _DependencyPropDictionary;
	public string _Name;
	public FieldBuilder _StaticToTelsalinField;
	public FieldBuilder _InstanceToTelsalinField;
	/// <summary>
	/// The per-instance int field that takes the InstanceCreate result; zero sends readers through
	/// the virtual $get_idx instead.
	/// </summary>
	public FieldBuilder _idxBuilder;
	/// <summary>
	/// The per-instance int flag cleared by the constructor and set to 1 after InstanceDispose has
	/// been called.
	/// </summary>
	public FieldBuilder _disposedBuilder;
	public MethodBuilder _get_idx;
	public MethodBuilder _InitializeInstanceFields;
	public MethodBuilder _InitializeSharedFields;
	public AssemblyBuilder _AssemblyBuilder;
	public TypeBuilder _LocalBridgeLoader;
	/// <summary>
	/// When non-zero, the constructor uses the four-argument ToTelsalin constructor and this value
	/// is baked into the IL as a native int.
	/// </summary>
	public int _ptrs;
	public int _idxTemplate;
	public int _debug;
	public int _dynamic;
	/// <summary>
	/// Not read anywhere in this class.
	/// </summary>
	public int _had_error;
	public AssemblyCache _AssemblyCache;
	public Hashtable _NamespaceDictionary;
	public sTelsalinInterfaces* sdyalog;
	public ArrayList _EventTypes;
	/// <summary>
	/// FieldBuilders whose IL is emitted by DefineInstanceFieldInitializers; the shared list plays
	/// the same role for DefineSharedFieldInitializers.
	/// </summary>
	public ArrayList _InitializedInstanceFields;
	public ArrayList _InitializedSharedFields;
	public int _HasConstructor;
	public int _HasClassConstructor;
	public int _HasDefaultMember;
	/// <summary>
	/// Bit 16 (0x10000) marks an interface; IsInterface and InterfaceAttributes both test it.
	/// </summary>
	public uint _nsr_flags;
	public Type tPropertyChangedCallback;
	public Type tCoerceValueCallback;
	public Type tValidateValueCallback;
	public Type tPropertyMetadata;
	public Type tDependencyProperty;
	public Type tDependencyObject;
	public Type tDependencyPropertyChangedEventArgs;
	public static Assembly WindowsBase;
	public static bool TriedWindowsBase = false;

	/// <summary>
	/// Each namespace starts with an empty name dictionary and gets its assembly cache from the
	/// given handle.
	/// </summary>
	public TelsalinNamespace(sTelsalinInterfaces* _telsalin, tagGCHANDLE* hac) {
		_NamespaceDictionary = new Hashtable();
		sdyalog = _telsalin;
		_AssemblyCache = BridgeModule.beu(hac, null, 1u);
	}

	public uint IsInterface() {
		// Returns 1 when bit 16 is set and 0 otherwise, e.g. flags 0x10005 give 1.
		return _nsr_flags >> 16 & 1u;
	}

	/// <summary>
	/// Leaves an int index on the stack: the stored _idxBuilder value when it is non-zero,
	/// otherwise the result of a virtual call to $get_idx on this.
	/// </summary>
	public void EmitIDXGetterCall(ILGenerator IL) {
		Label lblUseGetter = IL.DefineLabel();
		Label lblDone = IL.DefineLabel();
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _idxBuilder);
		IL.Emit(OpCodes.Ldc_I4_0);
		IL.Emit(OpCodes.Ceq);
		IL.Emit(OpCodes.Brtrue, lblUseGetter);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _idxBuilder);
		IL.Emit(OpCodes.Br, lblDone);
		IL.MarkLabel(lblUseGetter);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Callvirt, _get_idx);
		IL.MarkLabel(lblDone);
	}

	public void DefineIDXGetterFunction() {
		// Private and virtual, and returns the raw field value; EmitIDXGetterCall calls it only
		// when that value is zero.
		MethodBuilder getter = _TypeBuilder.DefineMethod("$get_idx", MethodAttributes.Private | MethodAttributes.Virtual, typeof(int), null);
		_get_idx = getter;
		ILGenerator IL = getter.GetILGenerator();
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _idxBuilder);
		IL.Emit(OpCodes.Ret);
	}

	public void DefineFieldInitializers() {
		// Only the signatures are declared here; their bodies are filled later by
		// DefineInstanceFieldInitializers and DefineSharedFieldInitializers.
		_InitializeInstanceFields = _TypeBuilder.DefineMethod("$InitializeInstanceFields", MethodAttributes.Private, null, null);
		_InitializeSharedFields = _TypeBuilder.DefineMethod("$InitializeSharedFields", MethodAttributes.Private | MethodAttributes.Static, null, null);
	}

	public Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, ulong flags, Type tDefault, char* desc) {
		// Passes x = 1, so a name that is neither emitted here nor found in the cache throws
		// instead of falling back to tDefault.
		return GetActiveType(_NamespaceDictionary, p, flags, tDefault, desc, 1);
	}

	/// <summary>
	/// The type p names: one being emitted in this workspace, else one of the assembly cache; an
	/// empty name gives tDefault, and an unknown one an error when x is non-zero.
	/// </summary>
	public Type GetActiveType(Hashtable _NamespaceDictionary, Pocket* p, ulong flags, Type tDefault, char* desc, int x) {
		string name = p == null ? "" : BridgeModule.PockToString(p);
		if (name.Length == 0)
			return tDefault;
		// Types being emitted take precedence over cache lookups, so a workspace name hides a
		// loaded type of the same name.
		TelsalinNamespace ns = _NamespaceDictionary[name] as TelsalinNamespace;
		Type t = ns != null ? ns._TypeBuilder : BridgeModule._IsType(_AssemblyCache, name);
		if (t == null && x != 0)
			throw new TypeLoadException("Unknown type \"" + name + "\" for " + new string(desc));
		if (t == null)
			return tDefault;
		return t;
	}

	public MethodAttributes InterfaceAttributes() {
		// PrivateScope is zero, so a non-interface adds no bits to the attributes built by the
		// helpers below, while an interface makes every helper that uses this method emit abstract
		// methods.
		if ((_nsr_flags & 65536u) == 0u)
			return MethodAttributes.PrivateScope;
		return MethodAttributes.Abstract;
	}

	public MethodBuilder TypeBuilder_DefineOverrideMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		// NewSlot gives the method a fresh vtable slot instead of reusing the base one; the
		// virtual variant below omits it.
		return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.NewSlot, Result, ArgTypes);
	}

	public MethodBuilder TypeBuilder_DefineVirtualMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
	}

	public MethodBuilder TypeBuilder_DefineMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.Public | MethodAttributes.HideBySig, Result, ArgTypes);
	}

	public MethodBuilder TypeBuilder_DefineFamilyMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.Family | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
	}

	public MethodBuilder TypeBuilder_DefinePrivateMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		return _TypeBuilder.DefineMethod(name, InterfaceAttributes() | MethodAttributes.Private | MethodAttributes.Virtual | MethodAttributes.HideBySig, Result, ArgTypes);
	}

	public MethodBuilder TypeBuilder_DefineStaticMethod(TypeBuilder _TypeBuilder, string name, Type Result, Type[] ArgTypes) {
		// Static methods skip InterfaceAttributes, so they are never made abstract.
		return _TypeBuilder.DefineMethod(name, MethodAttributes.Public | MethodAttributes.Static, Result, ArgTypes);
	}

	public ConstructorBuilder TypeBuilder_DefineConstructor(TypeBuilder _TypeBuilder, Type[] ArgTypes) {
		return _TypeBuilder.DefineConstructor(MethodAttributes.Public, CallingConventions.Standard, ArgTypes);
	}

	public void AddSynchronization() {
	}

	public void AddDefaultMember(string name) {
		// The attribute is applied once per type; later calls with other names are ignored.
		if (_HasDefaultMember == 0) {
			object[] args = new object[1] { name };
			Type[] argTypes = new Type[1] { typeof(string) };
			CustomAttributeBuilder attribute = new CustomAttributeBuilder(typeof(DefaultMemberAttribute).GetConstructor(argTypes), args);
			_TypeBuilder.SetCustomAttribute(attribute);
			_HasDefaultMember = 1;
		}
	}

	public int EmitBaseConstructor(TypeBuilder tb, ILGenerator IL) {
		Type baseType = tb.BaseType;
		Type[] argTypes = TelsalinNet.Utils.EmptyTypeArray;
		ParameterModifier[] modifiers = new ParameterModifier[0];
		// Looks only for a parameterless constructor, public or not; base classes that lack one
		// get no base call emitted.
		ConstructorInfo baseConstructor = baseType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, argTypes, modifiers);
		if (baseConstructor != null) {
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Call, baseConstructor);
		}
		// Returns 1 when a base constructor call was emitted and 0 otherwise, so the caller can
		// tell whether the base was chained.
		return baseConstructor != null ? 1 : 0;
	}

	/// <summary>
	/// Order matters: the ToTelsalin field must be set before $InitializeInstanceFields runs, because
	/// the initialisers read it. The index is stored last, from InstanceCreate, and _disposed is
	/// reset first.
	/// </summary>
	public void EmitConstructorBody(ILGenerator IL, int interpreter_arg_index) {
		Type tToTelsalin = typeof(ToTelsalin);
		// A non-zero _ptrs selects the native-pointer ToTelsalin constructor. The interpreter
		// pointer and _ptrs are baked into the IL as 64-bit constants.
		if (_ptrs != 0) {
			// The arguments pushed are sdyalog, _ptrs, _idxTemplate and _debug, matching this
			// constructor signature in order.
			Type[] ptrArgTypes = new Type[4] { typeof(IntPtr), typeof(IntPtr), typeof(int), typeof(int) };
			ConstructorInfo ptrConstructor = tToTelsalin.GetConstructor(ptrArgTypes);
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldc_I8, (long)sdyalog);
			IL.Emit(OpCodes.Conv_I);
			IL.Emit(OpCodes.Ldc_I8, (long)_ptrs);
			IL.Emit(OpCodes.Conv_I);
			IL.Emit(OpCodes.Ldc_I4, _idxTemplate);
			IL.Emit(OpCodes.Ldc_I4, _debug);
			IL.Emit(OpCodes.Newobj, ptrConstructor);
			// With an interpreter argument the result goes to the static field, otherwise to the
			// instance field, always with "this" pushed first as the stfld target.
			if (interpreter_arg_index >= 0) {
				IL.Emit(OpCodes.Stfld, _StaticToTelsalinField);
			} else {
				IL.Emit(OpCodes.Stfld, _InstanceToTelsalinField);
			}
		} else if (interpreter_arg_index >= 0) {
			// The eight arguments pushed below follow this order: executing assembly, dynamic
			// assembly name, _Name, _debug, the emitted Type, two nulls and the interpreter
			// argument.
			Type[] argTypes = new Type[8] {
				typeof(Assembly), typeof(string), typeof(string), typeof(int),
				typeof(Type), typeof(string), typeof(string), typeof(Telsalin.TelsalinInterpreter)
			};
			ConstructorInfo constructor = tToTelsalin.GetConstructor(argTypes);
			EmitToTelsalinFieldSetter(IL, 1, interpreter_arg_index);
			MethodInfo getExecutingAssembly = argTypes[0].GetMethod("GetExecutingAssembly");
			IL.Emit(OpCodes.Call, getExecutingAssembly);
			IL.Emit(OpCodes.Ldstr, _AssemblyBuilder.GetName().Name);
			IL.Emit(OpCodes.Ldstr, _Name);
			IL.Emit(OpCodes.Ldc_I4, _debug);
			IL.Emit(OpCodes.Ldtoken, _TypeBuilder);
			IL.Emit(OpCodes.Call, typeof(Type).GetMethod("GetTypeFromHandle"));
			IL.Emit(OpCodes.Ldnull);
			IL.Emit(OpCodes.Ldnull);
			IL.Emit(OpCodes.Ldarg, interpreter_arg_index);
			IL.Emit(OpCodes.Newobj, constructor);
			EmitToTelsalinFieldSetter(IL, 2, interpreter_arg_index);
		}
		// Reached in every case; when _ptrs is zero and the interpreter index is negative, no
		// ToTelsalin is built here and the getter relies on the fields already holding one.
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Call, _InitializeInstanceFields);
		IL.Emit(OpCodes.Ldarg_0);
		// The ToTelsalin pushed here is the target for the InstanceCreate call below. The "this"
		// pushed before it is the target of the final stfld to _idxBuilder.
		EmitToTelsalinFieldGetter(IL, 0);
		// Clearing _disposed sits between pushes but leaves the stack balanced, so the pending
		// "this" and ToTelsalin are untouched.
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldc_I4, 0);
		IL.Emit(OpCodes.Stfld, _disposedBuilder);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldnull);
		// InstanceCreate receives this and null, and its int result is stored into _idxBuilder on
		// the "this" pushed earlier.
		IL.Emit(OpCodes.Call, tToTelsalin.GetMethod("InstanceCreate"));
		IL.Emit(OpCodes.Stfld, _idxBuilder);
	}

	public void EmitInstanceFieldInitializerIL(ILGenerator IL, FieldBuilder et) {
		MethodInfo getTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
		// Calls InitializeInstanceField on the chosen ToTelsalin with this, the emitted Type and
		// the field name.
		EmitToTelsalinFieldGetter(IL, 0);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldtoken, _TypeBuilder);
		IL.Emit(OpCodes.Call, getTypeFromHandle);
		IL.Emit(OpCodes.Ldstr, et.Name);
		IL.Emit(OpCodes.Call, typeof(ToTelsalin).GetMethod("InitializeInstanceField"));
	}

	public void DefineInstanceFieldInitializers() {
		ILGenerator IL = _InitializeInstanceFields.GetILGenerator();
		// Each entry is cast to FieldBuilder; the order of the list is the order in which the
		// fields are initialised.
		foreach (object field in _InitializedInstanceFields) {
			EmitInstanceFieldInitializerIL(IL, field as FieldBuilder);
		}
		IL.Emit(OpCodes.Ret);
	}

	public void EmitSharedFieldInitializerIL(ILGenerator IL, FieldBuilder et) {
		MethodInfo getTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
		// Shared fields always use the static ToTelsalin, since no instance exists in a static
		// method.
		IL.Emit(OpCodes.Ldsfld, _StaticToTelsalinField);
		IL.Emit(OpCodes.Ldtoken, _TypeBuilder);
		IL.Emit(OpCodes.Call, getTypeFromHandle);
		IL.Emit(OpCodes.Ldstr, et.Name);
		IL.Emit(OpCodes.Call, typeof(ToTelsalin).GetMethod("InitializeSharedField"));
	}

	public void InjectInstanceDisposeCall(ILGenerator IL) {
		// Calls InstanceDispose with the index, the constant 1 and the current _disposed flag,
		// discards its result, then sets _disposed to 1 so the next call sees it as already
		// disposed.
		EmitToTelsalinFieldGetter(IL, 0);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _idxBuilder);
		IL.Emit(OpCodes.Ldc_I4, 1);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldfld, _disposedBuilder);
		IL.Emit(OpCodes.Call, typeof(ToTelsalin).GetMethod("InstanceDispose"));
		IL.Emit(OpCodes.Pop);
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Ldc_I4, 1);
		IL.Emit(OpCodes.Stfld, _disposedBuilder);
	}

	public void InjectDisposeSequence(ILGenerator IL) {
		// The base Dispose runs first, then the ToTelsalin cleanup, then
		// GC.SuppressFinalize(this), so a disposed object is not finalised again.
		InjectBaseDisposeCall(IL);
		InjectInstanceDisposeCall(IL);
		InjectSupressFinalize(IL);
	}

	public MethodInfo base_dispose() {
		MethodInfo baseDispose = null;
		// IDisposable declares a single method, so TargetMethods[0] is the base class
		// implementation of Dispose; any exception from the mapping is swallowed and gives null.
		if (typeof(IDisposable).IsAssignableFrom(_TypeBuilder.BaseType)) {
			try {
				InterfaceMapping map = _TypeBuilder.BaseType.GetInterfaceMap(typeof(IDisposable));
				baseDispose = map.TargetMethods[0];
			} catch (Exception) {
			}
		}
		return baseDispose;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool base_disposes() {
		return base_dispose() != null;
	}

	public void InjectBaseDisposeCall(ILGenerator IL) {
		if (base_disposes()) {
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Call, base_dispose());
		}
	}

	public void InjectSupressFinalize(ILGenerator IL) {
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Call, typeof(GC).GetMethod("SuppressFinalize"));
	}

	public void DefineFinalizers() {
		MethodBuilder dispose = _IDisposable_Dispose;
		// When _IDisposable_Dispose is already set its body is not generated here and the
		// finalizer simply calls it.
		if (dispose == null) {
			MethodAttributes attributes = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig;
			if (base_disposes()) {
				MethodInfo baseDispose = base_dispose();
				attributes = baseDispose.Attributes;
				// Only a virtual, non-final base Dispose can be overridden; it keeps the base
				// attributes so the override matches its slot.
				if ((attributes & (MethodAttributes.Virtual | MethodAttributes.Final)) == MethodAttributes.Virtual) {
					dispose = _TypeBuilder.DefineMethod("$Dispose", baseDispose.Attributes, null, null);
					_TypeBuilder.DefineMethodOverride(dispose, baseDispose);
				}
			}
			if (dispose == null) {
				// A base that implements IDisposable but seals Dispose does not get the interface
				// added again; $Dispose then reimplements IDisposable.Dispose with the base
				// attributes.
				if (!base_disposes()) {
					_TypeBuilder.AddInterfaceImplementation(typeof(IDisposable));
				}
				dispose = _TypeBuilder.DefineMethod("$Dispose", attributes, null, null);
				_TypeBuilder.DefineMethodOverride(dispose, typeof(IDisposable).GetMethod("Dispose"));
			}
			ILGenerator disposeIL = dispose.GetILGenerator();
			InjectDisposeSequence(disposeIL);
			disposeIL.Emit(OpCodes.Ret);
		}
		MethodBuilder finalizer = TypeBuilder_DefineVirtualMethod(_TypeBuilder, "Finalize", null, null);
		ILGenerator IL = finalizer.GetILGenerator();
		// Any exception thrown by Dispose during finalisation is caught and dropped, so the base
		// Finalize still runs.
		IL.BeginExceptionBlock();
		IL.Emit(OpCodes.Ldarg_0);
		IL.Emit(OpCodes.Call, dispose);
		IL.BeginCatchBlock(typeof(Exception));
		IL.Emit(OpCodes.Pop);
		IL.EndExceptionBlock();
		MethodInfo baseFinalize = _TypeBuilder.BaseType.GetMethod("Finalize", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (baseFinalize != null) {
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Call, baseFinalize);
		}
		IL.Emit(OpCodes.Ret);
	}

	public void DefineSharedFieldInitializers() {
		ILGenerator IL = _InitializeSharedFields.GetILGenerator();
		foreach (object field in _InitializedSharedFields) {
			EmitSharedFieldInitializerIL(IL, field as FieldBuilder);
		}
		IL.Emit(OpCodes.Ret);
	}

	public void AddWebMethodAttribute(MethodBuilder Fn) {
		object[] args = TelsalinNet.Utils.EmptyObjectArray;
		Type[] argTypes = TelsalinNet.Utils.EmptyTypeArray;
		CustomAttributeBuilder attribute = new CustomAttributeBuilder(
			Assembly.LoadWithPartialName("System.Web.Services").GetType("System.Web.Services.WebMethodAttribute").GetConstructor(argTypes), args);
		Fn.SetCustomAttribute(attribute);
	}

	public string GetPropertyAccessorName(string name, ulong flags, [MarshalAs(UnmanagedType.U1)] bool full) {
		// Only the part after the last dot gets the prefix. For example "IFoo.Bar" with flag 8
		// gives "set_Bar", and with full set gives "IFoo.set_Bar"; a name with no dot is used
		// whole.
		int lastDot = name.LastIndexOf('.');
		string accessor = name.Substring(lastDot + 1);
		if ((flags & 8ul) != 0ul && !accessor.StartsWith("set_")) {
			accessor = "set_" + accessor;
		}
		// Both flags together prefix twice, giving "get_set_Bar", because the set check runs
		// first.
		if ((flags & 16ul) != 0ul && !accessor.StartsWith("get_")) {
			accessor = "get_" + accessor;
		}
		if (full) {
			accessor = name.Substring(0, lastDot + 1) + accessor;
		}
		return accessor;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	public bool OverrideInterfaceMethod(MethodInfo fnBuilder, string name, ulong flags, Type[] ArgTypes) {
		bool overridden = false;
		int lastDot = name.LastIndexOf('.');
		// The name must contain a dot; with none, lastDot is -1 and Substring throws
		// ArgumentOutOfRangeException.
		string interfaceName = name.Substring(0, lastDot);
		string methodName = GetPropertyAccessorName(name, flags, false);
		Type interfaceType = BridgeModule._IsType(_AssemblyCache, interfaceName);
		if (interfaceType != null) {
			// The override is bound only when the interface has a method of that accessor name
			// with exactly these argument types; otherwise false is returned and nothing is
			// changed.
			MethodInfo interfaceMethod = interfaceType.GetMethod(methodName, ArgTypes);
			if (interfaceMethod != null) {
				_TypeBuilder.DefineMethodOverride(fnBuilder, interfaceMethod);
				overridden = true;
			}
		}
		return overridden;
	}

	public void EmitBaseDefinitionCall(MethodBuilder fnBuilder, Type[] ArgTypes) {
		if ((fnBuilder.Attributes & MethodAttributes.Virtual) != 0) {
			MethodInfo baseMethod = _TypeBuilder.BaseType.GetMethod(fnBuilder.Name,
				BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, ArgTypes, null);
			if (baseMethod != null) {
				string baseName = "$BASE" + fnBuilder.Name;
				// The $BASE copy drops Virtual, so calls to it always reach the base
				// implementation rather than the override.
				ILGenerator IL = _TypeBuilder.DefineMethod(baseName, fnBuilder.Attributes & ~MethodAttributes.Virtual, fnBuilder.ReturnType, ArgTypes).GetILGenerator();
				// The loop runs Length + 1 times because argument 0 is "this"; for two parameters
				// it loads args 0, 1 and 2.
				for (int i = 0; i <= ArgTypes.Length; i++) {
					IL.Emit(OpCodes.Ldarg, i);
				}
				// A plain call, not callvirt, is what reaches the base method without virtual
				// dispatch.
				IL.Emit(OpCodes.Call, baseMethod);
				IL.Emit(OpCodes.Ret);
			}
		}
	}

	/// <summary>
	/// Leaves the ToTelsalin to use on the stack. A non-zero static_member reads only the static
	/// field. Otherwise the instance field is preferred, and the static field is the fallback when
	/// the instance field is null.
	/// </summary>
	public void EmitToTelsalinFieldGetter(ILGenerator IL, byte static_member) {
		Label lblDone = IL.DefineLabel();
		Label lblInstance = IL.DefineLabel();
		if (static_member != 0) {
			IL.Emit(OpCodes.Ldsfld, _StaticToTelsalinField);
		} else {
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldfld, _InstanceToTelsalinField);
			IL.Emit(OpCodes.Ldnull);
			// cgt.un against null yields 1 for a non-null reference, which selects the instance
			// field.
			IL.Emit(OpCodes.Cgt_Un, 0);
			IL.Emit(OpCodes.Brtrue_S, lblInstance);
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldfld, _StaticToTelsalinField);
			IL.Emit(OpCodes.Br_S, lblDone);
			IL.MarkLabel(lblInstance);
			IL.Emit(OpCodes.Ldarg_0);
			IL.Emit(OpCodes.Ldfld, _InstanceToTelsalinField);
			IL.MarkLabel(lblDone);
		}
	}

	/// <summary>
	/// Split into two passes around the code that builds the ToTelsalin. Pass 1 pushes "this" ahead
	/// of it. Pass 2 stores it into the instance field when the interpreter argument is non-null,
	/// otherwise into the static field. Any other pass value emits nothing.
	/// </summary>
	public void EmitToTelsalinFieldSetter(ILGenerator IL, int pass, int interpreter_arg_index) {
		if (pass == 1) {
			IL.Emit(OpCodes.Ldarg_0);
		} else if (pass == 2) {
			Label lblInstance = IL.DefineLabel();
			Label lblDone = IL.DefineLabel();
			// The choice is made at run time from the interpreter argument, not at emit time, so
			// one constructor body serves both cases.
			IL.Emit(OpCodes.Ldarg, interpreter_arg_index);
			IL.Emit(OpCodes.Ldnull);
			IL.Emit(OpCodes.Cgt_Un, 0);
			IL.Emit(OpCodes.Brtrue_S, lblInstance);
			IL.Emit(OpCodes.Stfld, _StaticToTelsalinField);
			IL.Emit(OpCodes.Br_S, lblDone);
			IL.MarkLabel(lblInstance);
			IL.Emit(OpCodes.Stfld, _InstanceToTelsalinField);
			IL.MarkLabel(lblDone);
		}
	}

	public MethodBuilder DefineTriggeredGetter(NETFIELDINFO* fld, string name, Type FieldType) {
		MethodBuilder getter = _TypeBuilder.DefineMethod("get_" + name,
			MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, FieldType, null);
		ILGenerator IL = getter.GetILGenerator();
		// The pushed values form the call GetTriggeredField(index, name, Type) on the chosen
		// ToTelsalin.
		EmitToTelsalinFieldGetter(IL, 0);
		EmitIDXGetterCall(IL);
		IL.Emit(OpCodes.Ldstr, name);
		MethodInfo getTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
		IL.Emit(OpCodes.Ldtoken, FieldType);
		IL.Emit(OpCodes.Call, getTypeFromHandle);
		MethodInfo getTriggeredField = typeof(ToTelsalin).GetMethod("GetTriggeredField");
		IL.Emit(OpCodes.Call, getTriggeredField);
		// The call returns an object, so value-type properties are unboxed to FieldType; reference
		// types are returned as they are.
		if (FieldType.IsValueType) {
			IL.Emit(OpCodes.Unbox_Any, FieldType);
		}
		IL.Emit(OpCodes.Ret);
		return getter;
	}

	public MethodBuilder DefineTriggeredSetter(NETFIELDINFO* fld, string name, Type FieldType) {
		Type[] argTypes = new Type[1] { FieldType };
		MethodBuilder setter = _TypeBuilder.DefineMethod("set_" + name,
			MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName, null, argTypes);
		ILGenerator IL = setter.GetILGenerator();
		EmitToTelsalinFieldGetter(IL, 0);
		EmitIDXGetterCall(IL);
		IL.Emit(OpCodes.Ldstr, name);
		IL.Emit(OpCodes.Ldarg_1);
		// Value-type arguments are boxed so SetTriggeredField receives the index, name, value as
		// object and the field Type.
		if (FieldType.IsValueType) {
			IL.Emit(OpCodes.Box, FieldType);
		}
		MethodInfo getTypeFromHandle = typeof(Type).GetMethod("GetTypeFromHandle");
		IL.Emit(OpCodes.Ldtoken, FieldType);
		IL.Emit(OpCodes.Call, getTypeFromHandle);
		MethodInfo setTriggeredField = typeof(ToTelsalin).GetMethod("SetTriggeredField");
		IL.Emit(OpCodes.Call, setTriggeredField);
		IL.Emit(OpCodes.Ret);
		return setter;
	}
}

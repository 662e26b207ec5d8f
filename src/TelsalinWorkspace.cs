/*
 * Holds the state for building a dynamic assembly and stamps assembly-level attributes on it
 * through CustomAttributeBuilder. Version data comes from the two-column _verInfo table.
 * AddAssemblyNameVersion copies the version row into _AssemblyName, and AddVersionAttributes turns
 * each row into an attribute and then defines the version resource. EmitBridgeLoader adds a public
 * type whose static initializer loads two assemblies from the executing assembly's directory, but
 * only when _isolation is 3. TelsalinDelegateAssembly separately holds one run-only dynamic
 * assembly.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;
using System.Runtime.InteropServices;
using System.IO;

internal class TelsalinWorkspace
{
	public AssemblyBuilder _AssemblyBuilder;
	public ModuleBuilder _ModuleBuilder;
	public TypeBuilder _LocalBridgeLoader;
	public AssemblyName _AssemblyName;
	public Hashtable _NamespaceDictionary;
	public String _File;
	public unsafe char* _src_file;
	public Int64 _ptrs;
	public Int32 _save;
	/// <summary>
	/// Bit value 8 is tested by EmitBridgeLoader to choose the arguments passed to BridgeModule.ber
	/// and bes.
	/// </summary>
	public Int32 _flags;
	public Int32 _had_error;
	/// <summary>
	/// Written by AddIsolationAttribute and read by EmitBridgeLoader, so set it before emitting the
	/// loader.
	/// </summary>
	public Int32 _isolation;
	public unsafe sTelsalinInterfaces* sdyalog;
	/// <summary>
	/// Each row is a key/value pair: column 0 names the attribute, column 1 holds its string value.
	/// The row count is Length / 2.
	/// </summary>
	public String[,] _verInfo;

	public void AddTelsalinDebugAttribute(int debug)
	{
		object[] args = new object[1];
		Type[] types = new Type[1];

		types[0] = typeof(int);
		args[0] = debug;

		ConstructorInfo constructor = typeof(TelsalinDebugAttribute).GetConstructor(types);
		CustomAttributeBuilder cab = new CustomAttributeBuilder(constructor, args);

		_AssemblyBuilder.SetCustomAttribute(cab);
		// Keeps this instance reachable until the attribute has been set.
		GC.KeepAlive(this);
	}

	public void AddIsolationAttribute(int isolation)
	{
		object[] args = new object[1];
		Type[] types = new Type[1];

		types[0] = typeof(int);
		args[0] = isolation;

		ConstructorInfo constructor = typeof(TelsalinIsolationAttribute).GetConstructor(types);
		CustomAttributeBuilder cab = new CustomAttributeBuilder(constructor, args);
		_isolation = isolation;
		_AssemblyBuilder.SetCustomAttribute(cab);
		GC.KeepAlive(this);
	}

	public void AddCommandLineAttribute(string cmdline)
	{
		object[] args = new object[1];
		Type[] types = new Type[1];

		types[0] = typeof(String);
		args[0] = cmdline;

		ConstructorInfo constructor = typeof(TelsalinCommandLineAttribute).GetConstructor(types);
		CustomAttributeBuilder cab = new CustomAttributeBuilder(constructor, args);

		_AssemblyBuilder.SetCustomAttribute(cab);
		GC.KeepAlive(this);
	}

	public void AddPartiallyTrustedAttribute()
	{
		CustomAttributeBuilder cab;
		object[] args = TelsalinNet.Utils.EmptyObjectArray;
		Type[] types = TelsalinNet.Utils.EmptyTypeArray;

		cab = new CustomAttributeBuilder(typeof(System.Security.AllowPartiallyTrustedCallersAttribute).GetConstructor(types), args);
		_AssemblyBuilder.SetCustomAttribute(cab);
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Finds the constructor whose parameter types equal the runtime types of args. types has a
	/// single slot, which matches the one-element args built by AddVersionAttributes.
	/// </summary>
	public unsafe void AddStringAttribute(Type t, object[] args)
	{
		int i;
		ConstructorInfo constructor;
		Type[] types = new Type[1];

		i = 0;
		if (i < args.Length)
		{
			do
			{
				types[i] = args[i].GetType();
				i = i + 1;
			} while (i < args.Length);
		}

		constructor = t.GetConstructor(types);

		// A missing constructor is reported to BridgeModule.OutputStatusString with code 4, and
		// the attribute is skipped instead of throwing.
		if (null == constructor)
		{
			BridgeModule.OutputStatusString(sdyalog, 0, ("Could not find a constructor for CustomAttribute \""+ t.Name + "\" that accepts a single string parameter.\nCustom attributes that require different constructor parameters should be specified in the assembly's APL code rather than the Version Information Dialog.\nThis attribute has been omitted."), 4);
		}
		else
		{
			CustomAttributeBuilder cab = new CustomAttributeBuilder(constructor, args);
			_AssemblyBuilder.SetCustomAttribute(cab);
		}

		GC.KeepAlive(this);
	}
	
	public void AddAssemblyKeyFileAttribute(string keyName)
	{
		object[] args = new object[1];
		Type[] types = new Type[1];

		types[0] = typeof(String);
		args[0] = keyName;

		ConstructorInfo constructor = typeof(AssemblyKeyFileAttribute).GetConstructor(types);

		CustomAttributeBuilder cab = new CustomAttributeBuilder(constructor, args);
		_AssemblyBuilder.SetCustomAttribute(cab);
		GC.KeepAlive(this);
	}

	public void AddDelaySignAttribute()
	{
		object[] args = new object[1];
		Type[] types = new Type[1];

		types[0] = typeof(bool);
		args[0] = true;

		ConstructorInfo constructor = typeof(AssemblyDelaySignAttribute).GetConstructor(types);

		CustomAttributeBuilder cab = new CustomAttributeBuilder(constructor, args);
		_AssemblyBuilder.SetCustomAttribute(cab);
		GC.KeepAlive(this);
	}

	public unsafe void AddVersionAttributes()
	{
	   	Type t;
		String vikey;
		ulong vi_count;
		ulong vi_index;
		Object[] args;
		int i;

		// Length counts both columns, so halving it gives the rows; for example, a 5x2 table runs
		// 5 iterations.
		vi_count = (ulong) (_verInfo.Length / 2);
		for (vi_index = 0; vi_index < vi_count; vi_index += 1)
		{
			i = (int) vi_index;
			vikey = _verInfo[i, 0];		 // e.g. "Title"
			String viVal = _verInfo[i, 1];

			// Resolution tries three forms in turn. For key "AssemblyTitle", the bare name fails,
			// then "System.Reflection.AssemblyTitle" fails, and
			// "System.Reflection.AssemblyTitleAttribute" resolves.
			t = System.Type.GetType(vikey);
			if (null == t)
			{
				t = Type.GetType("System.Reflection." + vikey); // try with System.Reflection included
			}

			if (null == t)	// finally try with "Attribute" appended
			{
				t = Type.GetType("System.Reflection." + vikey + "Attribute");
			}

			if (null == t)
			{
				BridgeModule.OutputStatusString(sdyalog, 0, ("CustomAttribute type \"" + vikey + "\" could not be found in any of the referenced assemblies. Omitted."), 4);
			}
			else
			{
				args = new Object[1];
				args[0] = viVal;
				AddStringAttribute(t, args);
			}
		}

		// Runs after all attributes are set, so the unmanaged version resource reflects them.
		_AssemblyBuilder.DefineVersionInfoResource();
		GC.KeepAlive(this);
	}

	public unsafe void AddAssemblyNameVersion()
	{
		String errMsg;
		ulong vi_count;
		ulong vi_index;
		String viVal;
		String vikey;
		int i;
 
		if (null != _verInfo)
		{
			vi_count = (ulong) (_verInfo.Length / 2);

			for (vi_index = 0; vi_index < vi_count; vi_index += 1)
			{
				i = (int) vi_index;
				vikey = _verInfo[i, 0];
				viVal = _verInfo[i, 1];

				// Either spelling matches, ignoring case. Only the first matching row is used
				// because of the break below.
				if (String.Compare("AssemblyVersionAttribute", (String) (vikey), true) == 0 || String.Compare("AssemblyVersion", (String) (vikey), true) == 0)
				{
					try
					{
						_AssemblyName.Version = new Version(viVal);
					}
					catch (Exception caught)
					{
						_verInfo[i, 1] = "0.0.0.0";
						errMsg = "Invalid AssemblyVersionAttribute \"" + (String) (viVal);
						errMsg = errMsg + "\": ";
						errMsg = errMsg + (String) (caught.Message) + "\n";
						errMsg = errMsg + "Version set to \"0.0.0.0\"";
						BridgeModule.OutputStatusString(sdyalog, 0, errMsg, 4);
					}
					break;
				}					
			}
		}

		GC.KeepAlive(this);
	}

	public unsafe void EmitBridgeLoader()
	{
		Type[] mi_i_param;
		Type[] mi_int_param;
		int sreflength;
		char* pfn_str;
		int nreflength;

		TypeBuilder lbl_tb = _ModuleBuilder.DefineType("Telsalin.TelsalinLocalBridgeLoader", TypeAttributes.Public);
		lbl_tb.DefineField("$LocalBridgeAssembly", typeof(Assembly), FieldAttributes.Private | FieldAttributes.FamANDAssem | FieldAttributes.Static);

		if ((_flags & 8) != 0)
		{
			sreflength = 1;
		}
		else
		{
			sreflength = 0;
		}

		// Both lengths are 1 when flag 8 is set and 0 otherwise.
		nreflength = (0 == sreflength ? 0 : 1);

		BridgeModule.ber(64, sreflength, 1);
		// The string returned here is embedded below as the second file name to load.
		pfn_str = BridgeModule.bes(64, nreflength, 1);

		Type[] mi_2_param = new Type[2];

		Type st = typeof(string);
		mi_2_param[1] = st;
		mi_2_param[0] = st;

		mi_i_param = new Type[1];
		mi_i_param[0] = typeof(string);

		mi_int_param = new Type[1];
		mi_int_param[0] = typeof(int);

		ILGenerator il = lbl_tb.DefineTypeInitializer().GetILGenerator();

		if (_isolation == 3)
		{
			// The emitted code takes the executing assembly's CodeBase, cuts its first 8
			// characters and takes the directory part. It then duplicates that directory so it can
			// be combined with two file names in turn.
			il.Emit(OpCodes.Call, typeof(System.Reflection.Assembly).GetMethod("GetExecutingAssembly"));	// Get the Assembly
			il.Emit(OpCodes.Callvirt, typeof(System.Reflection.Assembly).GetProperty("CodeBase").GetGetMethod());

			// Strip the "file:///" prefix of the CodeBase.
			il.Emit(OpCodes.Ldc_I4_8);
			il.Emit(OpCodes.Call, typeof(String).GetMethod("Substring", mi_int_param));

			il.Emit(OpCodes.Call, typeof(System.IO.Path).GetMethod("GetDirectoryName"));

			il.Emit(OpCodes.Dup);

			il.Emit(OpCodes.Ldstr, "dyalognet.dll");
			il.Emit(OpCodes.Call, typeof(System.IO.Path).GetMethod("Combine", mi_2_param));
			il.Emit(OpCodes.Call, typeof(System.Reflection.Assembly).GetMethod("LoadFrom", mi_i_param));
			// The loaded Assembly is discarded, since only the load matters. This leaves the
			// duplicated directory on the stack for the second Combine.
			il.Emit(OpCodes.Pop);

			il.Emit(OpCodes.Ldstr, new String(pfn_str));
			il.Emit(OpCodes.Call, typeof(System.IO.Path).GetMethod("Combine", mi_2_param));
			il.Emit(OpCodes.Call, typeof(System.Reflection.Assembly).GetMethod("LoadFrom", mi_i_param));
			il.Emit(OpCodes.Pop);

			il.Emit(OpCodes.Ret);
		}
		else
		{
			// For any other isolation value the type initializer does nothing.
			il.Emit(OpCodes.Ret);
		}

		// CreateType completes the type, so no members can be added to lbl_tb afterwards.
		lbl_tb.CreateType();
		_LocalBridgeLoader = lbl_tb;
	}

	/// <summary>
	/// The whole byte array becomes the constructor argument of a BinaryAttribute on the given
	/// assembly.
	/// </summary>
	public static void AddWorkspaceAttribute(AssemblyBuilder ass, byte[] ws)
	{
		object[] args = new object[1];
		Type[] types = new Type[1];

		args[0] = ws;
		types[0] = typeof(byte[]);
		CustomAttributeBuilder cab = new CustomAttributeBuilder(typeof(BinaryAttribute).GetConstructor(types), args);
		ass.SetCustomAttribute(cab);
	}

	public unsafe void AddWorkspaceResource(char* wsid)
	{
		Stream stream = File.Open(new String(wsid), FileMode.Open, FileAccess.Read);
		byte[] wsbytes;
		try
		{
			// The cast to int bounds the buffer size at int.MaxValue bytes.
			int filelen = (int) stream.Length;

			wsbytes = new byte[filelen];
			stream.Read(wsbytes, 0, filelen);
			AddWorkspaceAttribute(_AssemblyBuilder, wsbytes);
		}
		finally
		{
			// The stream is closed even when reading or adding the attribute throws.
			stream.Close();
		}
		GC.KeepAlive(this);
	}


}

public class TelsalinDelegateAssembly
{
    private static AssemblyBuilder  _assembly;

    /// <summary>
    /// Returns the assembly built by the static constructor, which runs before this first returns.
    /// </summary>
    public static AssemblyBuilder GetAssembly()
    {
        return _assembly;
    }

    static TelsalinDelegateAssembly()
    {
        AssemblyName assemblyNameObj = new AssemblyName();
        assemblyNameObj.Name = "Telsalin APL Delegate Assembly";
        _assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(assemblyNameObj, AssemblyBuilderAccess.Run);
    }
}

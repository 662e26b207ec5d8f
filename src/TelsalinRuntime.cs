using System;

using System.Security;
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using IntPtr = System.IntPtr;
using Console = System.Console;
using Timer = System.Threading.Timer;
using Int32 = System.Int32;
using UInt32 = System.UInt32;
using UInt16 = System.UInt16;

#pragma warning disable 109

[StructLayout(LayoutKind.Sequential, Size = 32)]
[NativeCppClass]
internal struct AccessEnumeratorArgs
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 96)]
[NativeCppClass]
internal struct AccessFieldArgs
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 168)]
[NativeCppClass]
internal struct AccessPropertyArgs
{
	private long _value;
	// as in ExecuteMethodArgs; args are the index arguments of an indexed property, value the slot
	// that receives the value read or holds the value to set
	public unsafe tagGCHANDLE* handle;
	public unsafe tagGCHANDLE* type;
	public unsafe char* name;
	public unsafe LOCALP* args;
	public unsafe LOCALP* value;
	public unsafe tagGCHANDLE* exception;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct BID_UINT128
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 516)]
[NativeCppClass]
[UnsafeValueType]
internal struct BRIDGE_INFO
{
	private int _value;
	// the bridge's version, and the version of the runtime it runs on
	public int major;
	public int minor;
	public int build;
	public int revision;
	public int runtimeMajor;
	public int runtimeMinor;
}
[StructLayout(LayoutKind.Sequential, Size = 88)]
[NativeCppClass]
internal struct COLINFO
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 88)]
[NativeCppClass]
internal struct CallToStringArgs
{
	private long _value;
}
/// <summary>
/// Its constants choose the bind operation: 12 fetches a data object by name and 13 builds an event
/// delegate.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 672)]
[NativeCppClass]
[UnsafeValueType]
public struct DATA_HANDLER_INFO
{
	public const int TYPE_XML_COLLECTION = 12;
	public const int TYPE_GET_DELEGATE = 13;

	private long _value;
	// the variable's data index id and token, the kind of handler (0 a list, 1 a matrix of rows,
	// 2 a namespace), the names of its columns or members (a nested vector), the variable's name,
	// the parent handler (null: none), and, on return, the new handler
	public int id;
	public int token;
	public int kind;
	public unsafe LOCALP* columns;
	public unsafe char* name;
	public unsafe tagGCHANDLE* parent;
	public unsafe tagGCHANDLE* handler;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct DATA_HANDLER_NAMES
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 608)]
[NativeCppClass]
[UnsafeValueType]
internal struct DATA_HANDLER_UPDATE
{
	private long _value;
	// why the variable changed, the index of the item (-1: the whole), the new number of items
	// (-1: unchanged) and the name of the member that changed (null: none)
	public DATA_UPDATE_REASON reason;
	public int index;
	public int count;
	public unsafe char* name;
}
[StructLayout(LayoutKind.Sequential, Size = 112)]
[NativeCppClass]
internal struct TelsalinLoad
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 48)]
[NativeCppClass]
internal struct TelsalinStart
{
	private long _value;
}

public class TelsalinWeakReferences
{
    private UInt64 _space;
    private UInt64 _classdef;
}
[StructLayout(LayoutKind.Sequential, Size = 192)]
[NativeCppClass]
internal struct ExecuteMethodArgs
{
	private long _value;
	// the object (null for a static method), the type to look in (null: the object's own), the
	// method's name, its arguments (a nested vector of them, or one simple argument), the slot
	// that receives the result, and the exception when the call fails
	public unsafe tagGCHANDLE* handle;
	public unsafe tagGCHANDLE* type;
	public unsafe char* name;
	public unsafe LOCALP* args;
	public unsafe LOCALP* result;
	public unsafe tagGCHANDLE* exception;
}
[StructLayout(LayoutKind.Sequential, Size = 80)]
[NativeCppClass]
internal struct GetMethodDisplayFormArgs
{
	private long _value;
	// the member (a handle to a MemberInfo) and the slot that receives its display form
	public unsafe tagGCHANDLE* member;
	public unsafe LOCALP* result;
}
[StructLayout(LayoutKind.Sequential, Size = 80)]
[NativeCppClass]
internal struct GetStackArgs
{
	private long _value;
}
/// <summary>
/// Handle structs are 4 bytes, unlike the 8-byte interface pointers, so the sizes must not be made
/// uniform.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HDC__
{
	private int _value;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HINSTANCE__
{
	private int _value;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HKEY__
{
	private int _value;
}
[StructLayout(LayoutKind.Sequential, Size = 4)]
[NativeCppClass]
internal struct HWND__
{
	private int _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IBindCtx
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICLRRuntimeHost
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IClassFactory
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct ICorRuntimeHost
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct IDYALOG
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct IDYALOGMEMORYMANAGER
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct IDYALOGMETADATA
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct IDYALOGOBJECTS
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct IDYALOGSYNC
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct IDYALOGTRANSLATE
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IDispatch
{
	private long _value;
}
public interface INamespaceDisposer
{
	void DisposeOfNamespace();
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IShellItem
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IShellLibrary
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
internal struct IUnknown
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 112)]
[NativeCppClass]
[UnsafeValueType]
internal struct KNOWNFOLDER_DEFINITION
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 64)]
[NativeCppClass]
public struct LOCALP
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 200)]
[NativeCppClass]
internal struct NAMESPACEINFO
{
	private long _value;
	// the class's full name, its base type (null: Object), the assembly cache its types are
	// looked for in, its flags (bit 16: an interface), its number in the workspace, and its
	// debug level
	public unsafe char* name;
	public unsafe tagGCHANDLE* baseType;
	public unsafe tagGCHANDLE* ac;
	public uint flags;
	public int idxTemplate;
	public int debug;
}
[StructLayout(LayoutKind.Sequential, Size = 728)]
[NativeCppClass]
[UnsafeValueType]
internal struct NETFIELDINFO
{
	private long _value;
	// the field's name, its type's name, and its flags: 1 shared, 2 triggered (a property whose
	// value the interpreter keeps), 4 initialised by the interpreter
	public unsafe char* name;
	public unsafe LOCALP* type;
	public int flags;
}
[StructLayout(LayoutKind.Sequential, Size = 464)]
[NativeCppClass]
internal struct NET_FROM_APL
{
	private long _value;
	// the type, the member's name and the arguments to match; member receives the member chosen
	public unsafe tagGCHANDLE* type;
	public unsafe char* name;
	public unsafe LOCALP* args;
	public unsafe tagGCHANDLE* member;
	public unsafe tagGCHANDLE* exception;
}
[StructLayout(LayoutKind.Sequential, Size = 88)]
[NativeCppClass]
internal struct OLENET_STR
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 1024)]
[NativeCppClass]
[UnsafeValueType]
public struct Pocket
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 1032)]
[NativeCppClass]
[UnsafeValueType]
internal struct ROOT_POCKET
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 1096)]
[NativeCppClass]
[UnsafeValueType]
public struct ThreadMap
{
	private long _value;
	// the .NET thread made for an APL thread (a handle to its ThreadSync)
	public unsafe tagGCHANDLE* sync;
}
[StructLayout(LayoutKind.Sequential, Size = 8)]
[NativeCppClass]
public struct WEAK_REFERENCE
{
	private long _value;
}
/// <summary>
/// Sizes here follow the same rule as above: they must equal the native struct sizes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
[NativeCppClass]
internal struct WORKSPACEINFO
{
	private long _value;
	// the assembly's name, the file it is saved to (null: kept in memory only), the workspace
	// file it carries (null: none), its version information (a matrix of keys and values, or
	// null), and the debug, isolation and loader flags
	public unsafe char* name;
	public unsafe char* file;
	public unsafe char* wsid;
	public unsafe LOCALP* verinfo;
	public int debug;
	public int isolation;
	public int flags;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
internal struct _CUSTOM_SYSTEM_EVENT_TRIGGER_CONFIG
{
	private long _value;
}
[StructLayout(LayoutKind.Sequential, Size = 16)]
[NativeCppClass]
[UnsafeValueType]
internal struct _DEVICE_DATA_SET_RANGE
{
	private long _value;
}

public enum DATA_UPDATE_REASON
{
	UPD_INSERTED,
	UPD_REMOVED,
	UPD_CHANGED,
	ITEM
}
internal enum LOCALP_TYPE
{
	NST_NULL_POINTER
}
internal enum DOTNET_TYPE_FLAGS : uint
{
	DOTNET_TYPE_IS_INTERFACE = 1,
	DOTNET_TYPE_IS_SEALED = 2
}
/// <summary>
/// The table of function pointers that bgv fills, one slot for each field of tagDelegates.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 808)]
[NativeCppClass]
internal struct AppDomainThunksNative
{
	private long _value;
}

/*
 * Declares the delegate types that give managed signatures to calls crossing between managed and
 * native code. All but del_SetThunks open with an opaque void* pThis and a pointer to the shared
 * sTelsalinInterfaces block, followed by call-specific pointers to handles, LOCALP blocks or
 * argument structs. A result comes back as an int, uint or long, or as a pointer such as
 * tagGCHANDLE*. Further outputs are written through pointer-to-pointer or count parameters.
 * Parameters are pointers or blittable scalars, plus one struct passed by value. Two bool returns
 * need explicit marshalling. Any struct passed by pointer has to match the layout the native side
 * expects.
 */
using System.Runtime.InteropServices;

/// <summary>
/// No UnmanagedFunctionPointer attribute is applied to these delegates, so marshalling uses the
/// platform default calling convention. If an instance is handed to native code as a function
/// pointer, it must stay referenced for as long as native code can call it, or the garbage
/// collector can reclaim it.
/// </summary>
internal unsafe delegate int del_AbortNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* thread, int code);

/// <summary>
/// In C#, char* points at 16-bit UTF-16 units, not bytes. No length travels with message, so the
/// caller and the callee have to agree on where the string ends.
/// </summary>
internal unsafe delegate int del_Break(void* pThis, sTelsalinInterfaces* sdyalog, char* message);

internal unsafe delegate int del_BridgeStop(void* pThis, sTelsalinInterfaces* sdyalog);

internal unsafe delegate int del_CallBaseConstructor(void* pThis, sTelsalinInterfaces* sdyalog, ExecuteMethodArgs* args);

/// <summary>
/// tagGCHANDLE** with a separate 64-bit count lets one call cover several handles. The pointer
/// array belongs to the caller and must stay valid and unmoved until the call returns.
/// </summary>
internal unsafe delegate int del_CallDispose(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, ulong n);

/// <summary>
/// The result is a raw tagGCHANDLE* instead of an int, so the return value carries no separate
/// status code.
/// </summary>
internal unsafe delegate tagGCHANDLE* del_Cast(void* pThis, sTelsalinInterfaces* sdyalog, int flags, tagGCHANDLE* type, tagGCHANDLE* handle, LOCALP* lp);

internal unsafe delegate int del_CheckThreadAbort(void* pThis, sTelsalinInterfaces* sdyalog);

/// <summary>
/// U1 marshals the bool return as a single byte, where zero is false and any nonzero value is true.
/// Without it the default is the 4-byte Win32 BOOL, and three bytes the native side never set would
/// be read. The name here also arrives as a pointer plus an explicit ulong length.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal unsafe delegate bool del_ClassImplementsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name, ulong length);

internal unsafe delegate int del_ClearAppDomain(void* pThis, sTelsalinInterfaces* sdyalog);

internal unsafe delegate int del_Compact(void* pThis, sTelsalinInterfaces* sdyalog);

/// <summary>
/// Three separate char* strings and an inner handle are passed as raw addresses. Pointers are
/// blittable, so nothing is copied, and each must remain valid for the whole call.
/// </summary>
internal unsafe delegate tagGCHANDLE* del_CreateTelsalinException(void* pThis, sTelsalinInterfaces* sdyalog, int error, char* message, char* source, char* detail, tagGCHANDLE* inner);

internal unsafe delegate tagGCHANDLE* del_CreateException(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp);

internal unsafe delegate int del_CreateNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* thread);

internal unsafe delegate int del_CreateTypedDelegate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* t, LOCALP* lp, int flags);

internal unsafe delegate int del_DataBoundSendChanged(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handler, DATA_HANDLER_UPDATE* update);

internal unsafe delegate int del_Destroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int flags);

internal unsafe delegate int del_DisplayException(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int flags);

internal unsafe delegate int del_DumpObjectsToPocket(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp);

internal unsafe delegate tagGCHANDLE* del_DupHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

/// <summary>
/// This signature returns void, so the caller receives no result at all from this call.
/// </summary>
internal unsafe delegate void del_EmitDestroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit);

internal unsafe delegate int del_EmitEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, tagGCHANDLE* type, LOCALP* lp);

internal unsafe delegate int del_EmitField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, tagGCHANDLE* type, NETFIELDINFO* info);

internal unsafe delegate int del_EmitFunction(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, tagGCHANDLE* type, char* name, LOCALP* lp);

internal unsafe delegate tagGCHANDLE* del_EnumeratorCreate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

internal unsafe delegate int del_EnumeratorGetAll(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* enumerator, LOCALP* lp);

internal unsafe delegate int del_EnumeratorGetNext(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* enumerator, LOCALP* lp);

internal unsafe delegate int del_ExecuteMethod(void* pThis, sTelsalinInterfaces* sdyalog, ExecuteMethodArgs* args);

internal unsafe delegate int del_ExitApplication(void* pThis, sTelsalinInterfaces* sdyalog, int exitCode);

internal unsafe delegate int del_FinalizeNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ns, NAMESPACEINFO* info);

internal unsafe delegate tagGCHANDLE* del_FinalizeWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, WORKSPACEINFO* info);

internal unsafe delegate int del_FindBaseConstructorMatch(void* pThis, sTelsalinInterfaces* sdyalog, NET_FROM_APL* args);

internal unsafe delegate int del_FindMethodMatch(void* pThis, sTelsalinInterfaces* sdyalog, NET_FROM_APL* args);

/// <summary>
/// count is passed as uint*, so the callee can report a number back into caller memory alongside
/// the returned handle.
/// </summary>
internal unsafe delegate tagGCHANDLE* del_FindNetDefaultProp(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, tagGCHANDLE* type, uint* count);

internal unsafe delegate uint del_FindOverrideTargets(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

internal unsafe delegate int del_FindPropMatch(void* pThis, sTelsalinInterfaces* sdyalog, NET_FROM_APL* args);

internal unsafe delegate tagGCHANDLE* del_GetAppDomainHandle(void* pThis, sTelsalinInterfaces* sdyalog);

internal unsafe delegate tagGCHANDLE* del_GetBaseImplementation(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type);

internal unsafe delegate uint del_GetBridgeInfo(void* pThis, sTelsalinInterfaces* sdyalog, BRIDGE_INFO* info);

internal unsafe delegate int del_GetClassTree(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

/// <summary>
/// Here the count pointer is a signed int*, while del_FindNetDefaultProp uses uint*, so the two
/// calls cannot share one count variable.
/// </summary>
internal unsafe delegate tagGCHANDLE* del_GetConstructors(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, int* count);

internal unsafe delegate long del_GetControlHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

internal unsafe delegate int del_GetDataTableContents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* table, LOCALP* lp, LOCALP* options);

internal unsafe delegate int del_GetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

internal unsafe delegate int del_GetDesc(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name, int flags, int length);

/// <summary>
/// sender and eventArgs point at caller-owned pointer slots. This lets the callee hand back two
/// handles besides the int result, so both slots need writable memory.
/// </summary>
internal unsafe delegate int del_GetEventArgs(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* lp, tagGCHANDLE** sender, tagGCHANDLE** eventArgs);

internal unsafe delegate int del_GetEventHandler(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int index, tagGCHANDLE* type, char* name);

/// <summary>
/// The buffer pointer cp and its size arguments elsize and mlen travel separately. Nothing in the
/// signature ties them together, so any caller must keep them consistent with the memory it
/// supplies.
/// </summary>
internal unsafe delegate int del_GetExceptionMessage(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* cp, uint elsize, int mlen);

internal unsafe delegate int del_GetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

/// <summary>
/// As in del_ClassImplementsMember, the name comes with an explicit ulong length, and the result is
/// a uint rather than an int.
/// </summary>
internal unsafe delegate uint del_GetMemberFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, char* name, ulong length);

internal unsafe delegate int del_GetMembers(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp, int classes, int NonPublic, char* cp);

internal unsafe delegate int del_GetMethodDisplayForm(void* pThis, sTelsalinInterfaces* sdyalog, GetMethodDisplayFormArgs* args);

internal unsafe delegate tagGCHANDLE* del_GetMyType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name);

internal unsafe delegate int del_GetNthStackSection(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, int n);

internal unsafe delegate int del_GetProperty(void* pThis, sTelsalinInterfaces* sdyalog, AccessPropertyArgs* args);

internal unsafe delegate tagGCHANDLE* del_GetTypeBuilder(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

internal unsafe delegate uint del_GetTypeFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type);

internal unsafe delegate tagGCHANDLE* del_GetTypeOf(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name);

internal unsafe delegate int del_InSysError(void* pThis, sTelsalinInterfaces* sdyalog, int error, int flags);

internal unsafe delegate int del_InUse(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle);

internal unsafe delegate int del_InstallMetaDataForType(void* pThis, sTelsalinInterfaces* sdyalog, char* name);

/// <summary>
/// Like del_ClassImplementsMember and del_IsNamespace below, this returns a bool marshalled as one
/// byte rather than a 4-byte BOOL.
/// </summary>
[return: MarshalAs(UnmanagedType.U1)]
internal unsafe delegate bool del_IsInterfaceMethod(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, char* name);

/// <summary>
/// flags and member are out slots written through pointers. nonPublic is a plain int rather than a
/// marshalled bool, like NonPublic in del_GetMembers, so the zero and nonzero meaning is left to
/// the two sides.
/// </summary>
internal unsafe delegate int del_IsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name, int* flags, tagGCHANDLE** member, int nonPublic);

[return: MarshalAs(UnmanagedType.U1)]
internal unsafe delegate bool del_IsNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name);

internal unsafe delegate int del_IsType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, tagGCHANDLE** type);

internal unsafe delegate int del_IsTypeOrNamespace(void* pThis, sTelsalinInterfaces* sdyalog, char* name);

internal unsafe delegate int del_ListAllMetaData(void* pThis, sTelsalinInterfaces* sdyalog);

internal unsafe delegate tagGCHANDLE* del_Load(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, tagGCHANDLE* type, LOCALP* lp);

internal unsafe delegate tagGCHANDLE* del_LoadAssemblies(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* names);

internal unsafe delegate int del_LoadAssembly(void* pThis, sTelsalinInterfaces* sdyalog, char* name, int flags, char* buffer, ulong length);

internal unsafe delegate int del_MakeGenericType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, tagGCHANDLE** types, LOCALP* lp);

internal unsafe delegate int del_NameIsEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name);

internal unsafe delegate int del_NetControlGetIUnknown(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* control, IUnknown** unknown);

internal unsafe delegate tagGCHANDLE* del_NetControlLoad(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* parent, char* name, LOCALP* lp, tagGCHANDLE** control);

/// <summary>
/// flags is a 64-bit long here and in del_NewWorkspace, unlike the int flags elsewhere. Only these
/// two calls can carry bits above the low 32.
/// </summary>
internal unsafe delegate int del_NewCoreExe(void* pThis, sTelsalinInterfaces* sdyalog, WORKSPACEINFO* info, long flags);

internal unsafe delegate int del_NewDataBoundHandler(void* pThis, sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info);

internal unsafe delegate tagGCHANDLE* del_NewNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, NAMESPACEINFO* info);

internal unsafe delegate tagGCHANDLE* del_NewWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, WORKSPACEINFO* info, long flags);

internal unsafe delegate int del_OutputDebugText(void* pThis, sTelsalinInterfaces* sdyalog, char* sp);

internal unsafe delegate int del_RaiseEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* lp);

internal unsafe delegate Pocket* del_ReadUnicodeFile(void* pThis, sTelsalinInterfaces* sdyalog, char* fileName, int flags);

internal unsafe delegate int del_ReleaseSemaphore(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* semaphore);

internal unsafe delegate int del_RemoveAllEvents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type);

/// <summary>
/// RunOperator takes two handles, hl and hr, plus a separate LOCALP* res. RunmOperator takes only
/// hr and has no result pointer, so its outputs can only come back through args or the int return.
/// </summary>
internal unsafe delegate int del_RunOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* res, int fn);

internal unsafe delegate int del_RunmOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hr, int fn);

internal unsafe delegate int del_SameReference(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* left, tagGCHANDLE* right);

/// <summary>
/// sp is an int*, so each element is 32 bits wide. The other text parameters use 16-bit char.
/// </summary>
internal unsafe delegate int del_SendOutput(void* pThis, sTelsalinInterfaces* sdyalog, int* sp, int len);

internal unsafe delegate int del_SenseSearch(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, LOCALP* lp, char* quns, char* sp);

internal unsafe delegate int del_SetDataTableContents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* table, LOCALP* lp, LOCALP* options);

internal unsafe delegate int del_SetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

/// <summary>
/// target and handler are WEAK_REFERENCE structs passed by value, the only struct-by-value
/// parameters in these signatures. Their bytes are copied onto the call frame, so their layout must
/// match the native definition exactly.
/// </summary>
internal unsafe delegate int del_SetEventHandlerWeak(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int index, tagGCHANDLE* type, WEAK_REFERENCE target, WEAK_REFERENCE handler, byte* eventData, byte* handlerData);

internal unsafe delegate int del_SetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

internal unsafe delegate int del_SetProperty(void* pThis, sTelsalinInterfaces* sdyalog, AccessPropertyArgs* args);

/// <summary>
/// This is the only delegate without the pThis and sTelsalinInterfaces* pair and without unsafe. It
/// takes a single 64-bit long, so any address sent through idyalog has to be converted to long
/// first.
/// </summary>
internal delegate void del_SetThunks(long idyalog);

internal unsafe delegate int del_SetUnicodeTable(void* pThis, sTelsalinInterfaces* sdyalog, char* table);

internal unsafe delegate int del_SortRefArray(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handle, ulong count, int flags);

internal unsafe delegate int del__Sync(void* pThis, sTelsalinInterfaces* sdyalog, void* data);

internal unsafe delegate int del_delObjectToPock(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* handle, int flags);

internal unsafe delegate tagGCHANDLE* del_delPockToType(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise);

internal unsafe delegate tagGCHANDLE* del_delPockToTypes(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise);

/// <summary>
/// Beyond the common pair it receives only a LOCALP*, so anything besides the int return has to
/// come back through that pointer.
/// </summary>
internal unsafe delegate int del_doGetVersion(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp);

/// <summary>
/// The handle and the type handle are both raw pointers. They must remain valid until the call
/// returns, since the signature copies neither.
/// </summary>
internal unsafe delegate int del_doToString(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp);

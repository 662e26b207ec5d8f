/**
 * The CLR exposes a number of functions (apparently referred to as services) that the interpreter uses to communicate metadata (via the "GetBridgeInfo" service) and to execute operations via the ExecuteMethod service.
 */

using System.Reflection.Emit;
using Microsoft.Win32;
using System.Windows;

namespace BRIDGE
{
    //Delegates for functions exposed by CLR
    internal unsafe struct tagDelegates
    {
        /// <summary>
        /// No StructLayout attribute is given, but a C# struct still gets sequential layout by
        /// default. Field order therefore fixes each entry's offset. Inserting, removing or
        /// reordering a field moves every later entry for any code that reads this table by
        /// position.
        /// </summary>
        public del_GetBridgeInfo GetBridgeInfo;
        /// <summary>
        /// A newly created tagDelegates has every field set to null. Each entry has to be assigned
        /// before it is invoked, or the call throws NullReferenceException.
        /// </summary>
        public del_Load Load;
        public del_NameIsEvent NameIsEvent;
        public del_GetTypeFlags GetTypeFlags;
        public del_GetTypeBuilder GetTypeBuilder;
        public del_IsMember IsMember;
        public del_IsInterfaceMethod IsInterfaceMethod;
        public del_Destroy Destroy;
        public del_GetDesc GetDesc;
        /// <summary>
        /// GetProperty and SetProperty are separate slots, and so are GetField and SetField further
        /// down. Assigning the getter does not supply the setter, so each side of a pair has to be
        /// set on its own.
        /// </summary>
        public del_GetProperty GetProperty;
        public del_SetProperty SetProperty;
        public del_SetEventHandlerWeak SetEventHandlerWeak;
        public del_GetEventHandler GetEventHandler;
        public del_GetField GetField;
        public del_SetField SetField;
        public del_IsType IsType;
        public del_IsNamespace IsNamespace;
        public del_IsTypeOrNamespace IsTypeOrNamespace;
        public del_NewWorkspace NewWorkspace;
		public del_NewCoreExe NewCoreExe;
        public del_NewNamespace NewNamespace;
        public del_EmitFunction EmitFunction;
        public del_EmitField EmitField;
        public del_EmitEvent EmitEvent;
        public del_RaiseEvent RaiseEvent;
        public del_GetEventArgs GetEventArgs;
        public del_FinalizeNamespace FinalizeNamespace;
        public del_FinalizeWorkspace FinalizeWorkspace;
        public del_CreateTelsalinException CreateTelsalinException;
        public del_CreateException CreateException;
        public del_CallBaseConstructor CallBaseConstructor;
        public del_GetMethodDisplayForm GetMethodDisplayForm;
        /// <summary>
        /// Every field has its own del_-prefixed delegate type. Changing the signature of one entry
        /// touches only that type and this single declaration, not its neighbours.
        /// </summary>
        public del_ExecuteMethod ExecuteMethod;
        public del_BridgeStop BridgeStop;
        public del_LoadAssembly LoadAssembly;
        public del_LoadAssemblies LoadAssemblies;
        public del_Cast Cast;
        public del_Compact Compact;
        public del_ListAllMetaData ListAllMetaData;
        public del_InstallMetaDataForType InstallMetaDataForType;
        public del_InUse InUse;
        public del_DisplayException DisplayException;
        public del_GetExceptionMessage GetExceptionMessage;
        public del_SameReference SameReference;
        public del_GetTypeOf GetTypeOf;
		public del_ReadUnicodeFile ReadUnicodeFile;
        public del_DupHandle DupHandle;
        public del__Sync _Sync;
        public del_doToString doToString;
        public del_InSysError InSysError;
        public del_Break Break;
        public del_GetConstructors GetConstructors;
        public del_SortRefArray SortRefArray;
        public del_EmitDestroy EmitDestroy;
        /// <summary>
        /// EnumeratorCreate, EnumeratorGetNext and EnumeratorGetAll are three independent entries.
        /// Nothing in the struct ties them together, so code that uses more than one of them has to
        /// check that all of them are assigned.
        /// </summary>
        public del_EnumeratorCreate EnumeratorCreate;
        public del_EnumeratorGetNext EnumeratorGetNext;
        public del_EnumeratorGetAll EnumeratorGetAll;
        /// <summary>
        /// RunOperator and RunmOperator are declared with different delegate types. Their
        /// signatures can differ even though the names are close, so one cannot be assigned where
        /// the other is expected.
        /// </summary>
        public del_RunOperator RunOperator;
        public del_RunmOperator RunmOperator;
        public del_GetBaseImplementation GetBaseImplementation;
        public del_ClearAppDomain ClearAppDomain;
        public del_GetNthStackSection GetNthStackSection;
        public del_delObjectToPock delObjectToPock;
        public del_FindMethodMatch FindMethodMatch;
        public del_FindBaseConstructorMatch FindBaseConstructorMatch;
        public del_FindPropMatch FindPropMatch;
        public del_delPockToType delPockToType;
        public del_delPockToTypes delPockToTypes;
        public del_CreateNetThread CreateNetThread;
        public del_AbortNetThread AbortNetThread;
        public del_SetThunks SetThunks;
        public del_ExitApplication ExitApplication;
        public del_RemoveAllEvents RemoveAllEvents;

        /// <summary>
        /// The blank line above this field, and the one above GetDefaultProperty, only group the
        /// declarations in the source. They add no padding and no gap to the struct's layout.
        /// </summary>
        public del_GetControlHandle GetControlHandle;
        public del_GetMembers GetMembers;

        public del_GetDefaultProperty GetDefaultProperty;
        public del_SetDefaultProperty SetDefaultProperty;
        public del_FindNetDefaultProp FindNetDefaultProp;
        public del_GetMyType GetMyType;
        public del_GetClassTree GetClassTree;
        public del_GetMemberFlags GetMemberFlags;
        public del_FindOverrideTargets FindOverrideTargets;
        public del_CheckThreadAbort CheckThreadAbort;
        public del_SetUnicodeTable SetUnicodeTable;
        public del_ClassImplementsMember ClassImplementsMember;
        public del_NetControlLoad NetControlLoad;
        public del_NetControlGetIUnknown NetControlGetIUnknown;
        public del_SetDataTableContents SetDataTableContents;
        public del_GetDataTableContents GetDataTableContents;
        public del_SenseSearch SenseSearch;
        public del_CreateTypedDelegate CreateTypedDelegate;
        public del_NewDataBoundHandler NewDataBoundHandler;
        public del_DataBoundSendChanged DataBoundSendChanged;
        public del_GetAppDomainHandle GetAppDomainHandle;
        public del_CallDispose CallDispose;
        public del_DumpObjectsToPocket DumpObjectsToPocket;
        public del_ReleaseSemaphore ReleaseSemaphore;
        public del_OutputDebugText OutputDebugText;
        public del_SendOutput SendOutput;
        public del_MakeGenericType MakeGenericType;
        /// <summary>
        /// doGetVersion is the last entry. Adding a new field after it is the only kind of edit
        /// that leaves the offsets of all existing entries unchanged.
        /// </summary>
        public del_doGetVersion doGetVersion;
    }
}

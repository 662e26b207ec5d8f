/*
 * Serves as the managed end of a callback table that native code uses to work with .NET objects.
 * Each callback takes an instance pointer and an interface pointer first, then handles. Most turn
 * handles back into objects or types through BridgeModule.GetSavedObject and GetSavedType, or pass
 * their arguments straight to a BridgeModule underscore method and return its result. The static
 * constructor runs once: it fills the delegate holder, hands every delegate to native code through
 * bgv and stores the result in Thunks, then hooks domain unload, assembly resolve and type
 * resolve. Objects leave as handles from BridgeModule.SaveObject and are freed through
 * DestroyHandle, and registered namespace disposers run when the domain unloads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using System.Xaml;


public unsafe partial class AppDomainThunksImplementation {
  /// <summary>
  /// Holds the value returned by the bgv registration call in InternalSetThunks; GetThunksAndStick
  /// hands it back unchanged.
  /// </summary>
  public static long Thunks = 0;
  /// <summary>
  /// LoadAssemblies sets this to 1 after the first exception it catches, so only that first failure
  /// is displayed. Nothing in this class sets it back to 0, so every later failure returns null
  /// without a message.
  /// </summary>
  public static int failed = 0;

  /// <summary>
  /// Duplicates are not filtered, so registering the same disposer twice makes unload_domain call
  /// DisposeOfNamespace on it twice.
  /// </summary>
  public static void AddNamespaceToDisposeList(INamespaceDisposer ns) {
    NamespaceDisposers.Add(ns);
  }

  /// <summary>
  /// Being a static field, this holder keeps every delegate handed to bgv reachable for as long as
  /// the class is loaded, so the garbage collector cannot reclaim one of them.
  /// </summary>
  static tagDelegates Fns = new tagDelegates();

  /// <summary>
  /// Environment.Exit ends the process with exit code n and does not come back, so the return
  /// statement only satisfies the delegate signature.
  /// </summary>
  static int ExitApplication(void* pThis, sTelsalinInterfaces* sdyalog, int n) {
    Environment.Exit(n);
    return 0;
  }
  /// <summary>
  /// Resolves two handles: the target object and the Hashtable of its events. If the events handle
  /// holds anything other than a Hashtable, the as cast passes null on. The result is always 1,
  /// whatever the removal does.
  /// </summary>
  static int RemoveAllEvents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* events) {
    var o = BridgeModule.GetSavedObject(handle);
    var h = BridgeModule.GetSavedObject(events) as Hashtable;
    BridgeModule._RemoveAllEvents(o, h);
    return 1;
  }

  /// <summary>
  /// Looks up the object behind the handle and returns the control handle that BridgeModule
  /// computes for it, widened to a long.
  /// </summary>
  static long GetControlHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) {
    return BridgeModule.WinFormsGetControlHandle(BridgeModule.GetSavedObject(handle));
  }
  static int SenseSearch(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, LOCALP* lp, char* quns, char* cp) {
    return BridgeModule._SenseSearch(sdyalog, ac, lp, quns, cp);
  }

  /// <summary>
  /// Pure pass-through. The classes and NonPublic flags and the cp buffer go to _GetMembers
  /// untouched, and its return value is the result.
  /// </summary>
  static int GetMembers(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp, int classes, int NonPublic, char* cp) {
    return BridgeModule._GetMembers(sdyalog, handle, type, lp, classes, NonPublic, cp);
  }
  /// <summary>
  /// The object has to be resolved first because GetSavedType takes it as input alongside the type
  /// handle. The property value is written into lp, and the return is always 0.
  /// </summary>
  static int GetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp) {
    var o = BridgeModule.GetSavedObject(handle);
    var t = BridgeModule.GetSavedType(o, type);
    BridgeModule._GetDefaultProperty(sdyalog, o, t, lp);
    return 0;
  }
  /// <summary>
  /// Mirror of GetDefaultProperty: the same object-then-type lookup, with the value to store read
  /// from lp. The return is always 0.
  /// </summary>
  static int SetDefaultProperty(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp) {
    var o = BridgeModule.GetSavedObject(handle);
    var t = BridgeModule.GetSavedType(o, type);
    BridgeModule._SetDefaultProperty(sdyalog, o, t, lp);
    return 0;
  }
  /// <summary>
  /// The handle arrives by address. It is dereferenced once to find the object, and the address
  /// itself goes on to _FindNetDefaultProp, which can therefore write a different handle back into
  /// the caller's slot.
  /// </summary>
  static tagGCHANDLE* FindNetDefaultProp(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handle, tagGCHANDLE* type, uint* fnsyn) {
    var o = BridgeModule.GetSavedObject(*handle);
    var t = BridgeModule.GetSavedType(o, type);
    return BridgeModule._FindNetDefaultProp(sdyalog, o, t, handle, fnsyn);
  }
  /// <summary>
  /// Forwards the type slot, the context handle and the name unchanged; the handle returned by
  /// _GetMyType goes straight back to native code.
  /// </summary>
  static tagGCHANDLE* GetMyType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ptype, tagGCHANDLE* ac, char* name) {
    return BridgeModule._GetMyType(sdyalog, ptype, ac, name);
  }
  static int GetClassTree(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* rslt) {
    return BridgeModule._GetClassTree(sdyalog, handle, type, rslt);
  }
  static uint GetMemberFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, ulong len) {
    return BridgeModule._GetMemberFlags(handle, name, len);
  }
  static uint FindOverrideTargets(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, tagGCHANDLE* asms, LOCALP* Fn) {
    return BridgeModule._FindOverrideTargets(sdyalog, type, asms, Fn);
  }
  static int CheckThreadAbort(void* pThis, sTelsalinInterfaces* sdyalog) {
    return 0;
  }
  /// <summary>
  /// The return is marshalled as a single byte, so native code reads a one-byte boolean. Any
  /// nonzero result from _ClassImplementsMember becomes true, and 0 becomes false.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  static bool ClassImplementsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* cType, tagGCHANDLE* iType, char* name, ulong n_len) {
    return 0 != BridgeModule._ClassImplementsMember(cType, iType, name, n_len);
  }
  /// <summary>
  /// Inner is a handle slot passed by address, so _NetControlLoad can fill in a second handle next
  /// to the one it returns.
  /// </summary>
  static tagGCHANDLE* NetControlLoad(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, LOCALP* args, tagGCHANDLE** Inner) {
    return BridgeModule._NetControlLoad(sdyalog, ac, name, args, Inner);
  }
  static int NetControlGetIUnknown(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, IUnknown** ptr) {
    return BridgeModule._NetControlGetIUnknown(sdyalog, handle, ptr);
  }
  static int SetDataTableContents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags) {
    return BridgeModule._SetDataTableContents(sdyalog, handle, data, flags);
  }
  static int GetDataTableContents(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* data, LOCALP* flags) {
    return BridgeModule._GetDataTableContents(sdyalog, handle, data, flags);
  }
  static int NewDataBoundHandler(void* pThis, sTelsalinInterfaces* sdyalog, DATA_HANDLER_INFO* info) {
    return BridgeModule._NewDataBoundHandler(sdyalog, info);
  }
  static int DataBoundSendChanged(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handler, DATA_HANDLER_UPDATE* info) {
    return BridgeModule._DataBoundSendChanged(sdyalog, handler, info);
  }
  static int GetMethodDisplayForm(void* pThis, sTelsalinInterfaces* sdyalog, GetMethodDisplayFormArgs* args) {
    return BridgeModule._GetMethodDisplayForm(sdyalog, args);
  }

  /// <summary>
  /// Wraps the current AppDomain in a handle from BridgeModule.SaveObject, which native code then
  /// holds and later frees through Destroy.
  /// </summary>
  static tagGCHANDLE* GetAppDomainHandle(void* pThis, sTelsalinInterfaces* sdyalog) {
    return BridgeModule.SaveObject(AppDomain.CurrentDomain);
  }
  /// <summary>
  /// handles points to n consecutive handle slots, all passed together to _CallDispose.
  /// </summary>
  static int CallDispose(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, ulong n) {
    return BridgeModule._CallDispose(sdyalog, handles, n);
  }
  static int ReleaseSemaphore(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) {
    return 0;
  }
  static int OutputDebugText(void* pThis, sTelsalinInterfaces* sdyalog, char* text) {
    return 0;
  }
  static int MakeGenericType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, tagGCHANDLE** types, LOCALP* lp) {
    return (int)LOCALP_TYPE.NST_NULL_POINTER;
  }

  /// <summary>
  /// All call details, target and arguments travel in one ExecuteMethodArgs block. ExecuteMethod
  /// uses the same block for ordinary calls.
  /// </summary>
  static int CallBaseConstructor(void* pThis, sTelsalinInterfaces* sdyalog, ExecuteMethodArgs* args) {
    return BridgeModule._CallBaseConstructor(sdyalog, args);
  }
  static tagGCHANDLE* GetConstructors(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, int* flags) {
    return BridgeModule._GetConstructors(type, flags);
  }
  /// <summary>
  /// The trailing 0 fixes the last parameter of _Load for every load made through this table.
  /// </summary>
  static tagGCHANDLE* Load(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name, tagGCHANDLE* type, LOCALP* Args) {
    return BridgeModule._Load(sdyalog, ac, name, type, Args, 0);
  }
  static int ExecuteMethod(void* pThis, sTelsalinInterfaces* sdyalog, ExecuteMethodArgs* args) {
    return BridgeModule._ExecuteMethod(sdyalog, args);
  }
  static int GetProperty(void* pThis, sTelsalinInterfaces* sdyalog, AccessPropertyArgs* args) {
    return BridgeModule._GetProperty(sdyalog, args);
  }
  static int SetProperty(void* pThis, sTelsalinInterfaces* sdyalog, AccessPropertyArgs* args) {
    return BridgeModule._SetProperty(sdyalog, args);
  }
  /// <summary>
  /// GetField and SetField both pass a fixed trailing 0 to BridgeModule; the value is read from or
  /// written into args.
  /// </summary>
  static int GetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args) {
    return BridgeModule._GetField(sdyalog, handle, method, args, 0);
  }
  static int SetField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* method, LOCALP* args) {
    return BridgeModule._SetField(sdyalog, handle, method, args, 0);
  }
  /// <summary>
  /// A null object, from an empty or released handle, returns 0 before the events table is looked
  /// at. Otherwise the object's runtime type from GetType is used rather than a saved type,
  /// together with the events Hashtable.
  /// </summary>
  static int SetEventHandlerWeak(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int idx, tagGCHANDLE* events, WEAK_REFERENCE space, WEAK_REFERENCE classdef,
                                 byte* name, byte* fn) {
    var o = BridgeModule.GetSavedObject(handle);
    if (o != null) {
      var t = o.GetType();
      var h = BridgeModule.GetSavedObject(events) as Hashtable;
      return BridgeModule._SetEventHandlerWeak(sdyalog, t, o, idx, h, space, classdef, name, fn);
    } else
      return 0;
  }
  static int GetEventHandler(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int idx, tagGCHANDLE* events, char* name) {
    return BridgeModule._GetEventHandler(sdyalog, handle, idx, events, name);
  }

  /// <summary>
  /// The result is true when Type.GetMethod finds a public method with the given name. The return
  /// is marshalled as one byte, like ClassImplementsMember.
  /// </summary>
  [return: MarshalAs(UnmanagedType.U1)]
  static bool IsInterfaceMethod(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* type, char* name) {
    var found = false;
    try {
      var m = BridgeModule.GetSavedObject(type);
      var n = new string(name);
      // The direct cast throws InvalidCastException if the handle holds something other than a
      // Type. That exception is caught below and leaves found false.
      found = (((System.Type)m).GetMethod(n) != null);
    } catch (Exception e) {
      // GetMethod throws AmbiguousMatchException when the name has several overloads. For example,
      // a name with two public overloads lands here, and it still counts as present.
      if (e is System.Reflection.AmbiguousMatchException) found = true;
    }
    return found;
  }
  /// <summary>
  /// Resolves the object, then its type. A null type returns 0 before _IsMember is reached, so
  /// fnsyn and list are left untouched in that case.
  /// </summary>
  static int IsMember(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name, int* fnsyn, tagGCHANDLE** list, int flags) {
    var m = BridgeModule.GetSavedObject(handle);
    var t = BridgeModule.GetSavedType(m, type);
    if (t == null) {
      return 0;
    }

    return BridgeModule._IsMember(t, m, name, fnsyn, list, flags);
  }

  /// <summary>
  /// A null object gives 0. Otherwise the type is resolved from the object and the type handle, and
  /// _IsEvent decides.
  /// </summary>
  static int NameIsEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* name) {
    var t = BridgeModule.GetSavedObject(handle);
    if (t != null)
      return BridgeModule._IsEvent(BridgeModule.GetSavedType(t, type), name);
    else
      return 0;
  }

  /// <summary>
  /// Builds a bit mask from two Type properties. An interface yields only DOTNET_TYPE_IS_INTERFACE,
  /// because interfaces are not sealed; a sealed class such as string yields only
  /// DOTNET_TYPE_IS_SEALED. A null handle object gives 0.
  /// </summary>
  static uint GetTypeFlags(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) {
    // A direct cast, not as: a saved object that is not a Type throws instead of giving 0.
    var type = (System.Type)BridgeModule.GetSavedObject(handle);
    uint result = 0;
    if (type != null) {
      if (type.IsInterface)
        result |= (uint)DOTNET_TYPE_FLAGS.DOTNET_TYPE_IS_INTERFACE;
      if (type.IsSealed)
        result |= (uint)DOTNET_TYPE_FLAGS.DOTNET_TYPE_IS_SEALED;
    }
    return result;
  }

  /// <summary>
  /// Wraps the builder from _GetTypeBuilder in a new saved handle before returning it.
  /// </summary>
  static tagGCHANDLE* GetTypeBuilder(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) {
    return BridgeModule.SaveObject(BridgeModule._GetTypeBuilder(handle));
  }

  static int Destroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int dispose) {
    return BridgeModule.DestroyHandle(handle);
  }

  static int GetDesc(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, char* cp, int len, int full) {
    return BridgeModule._GetDesc(handle, type, cp, len, full);
  }

  /// <summary>
  /// The return value is 1 or 0 for found or not found. When a slot is supplied, it also receives
  /// the handle.
  /// </summary>
  static int IsType(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* cp, tagGCHANDLE** handle) {
    var t = BridgeModule._IsType(ac, cp);

    // The slot is optional: with a null pointer only the 1 or 0 answer is produced. With a slot,
    // it receives 0 when nothing matched, or the address of a freshly saved handle for the type,
    // written as a 64-bit value.
    if (handle != null) {
      if (t == null)
        *(long*)handle = 0;
      else
        *(long*)handle = (long)BridgeModule.SaveObject(t);
    }
    return (t != null) ? 1 : 0;
  }

  static int doToString(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type, LOCALP* lp) {
    return BridgeModule._doToString(sdyalog, handle, type, lp);
  }

  static int doGetVersion(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp) {
    return BridgeModule._doGetVersion(sdyalog, lp);
  }

  static tagGCHANDLE* CreateTelsalinException(void* pThis, sTelsalinInterfaces* sdyalog, int error, char* msg, char* stack, char* source, tagGCHANDLE* inner) {
    return BridgeModule._CreateTelsalinException(error, msg, stack, source, inner);
  }
  static tagGCHANDLE* CreateException(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp) {
    return BridgeModule._CreateException(lp);
  }


  static int BridgeStop(void* pThis, sTelsalinInterfaces* sdyalog) {
    BridgeModule._BridgeStop();
    return 1;
  }

  /// <summary>
  /// ebuf and elen give _LoadAssembly a caller-owned buffer and its length, so it can place error
  /// text there.
  /// </summary>
  static int LoadAssembly(void* pThis, sTelsalinInterfaces* sdyalog, char* file, int read, char* ebuf, ulong elen) {
    return BridgeModule._LoadAssembly(sdyalog, file, read, ebuf, elen);
  }
  static tagGCHANDLE* LoadAssemblies(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* domain, tagGCHANDLE* ac, char* names) {
    // Starts as a null pointer, so any exception in the load returns null to native code.
    tagGCHANDLE* r = (tagGCHANDLE*)0;
    try {
      r = BridgeModule._LoadAssemblies(sdyalog, domain, ac, names);
    } catch (Exception e) {
      // Only the first failure across all calls is displayed, through the failed flag; later
      // failures are silent.
      if (failed == 0) {
        BridgeModule._DisplayException(sdyalog, e, 0);
        failed = 1;
      }
    }
    return r;
  }
  static tagGCHANDLE* Cast(void* pThis, sTelsalinInterfaces* sdyalog, int code, tagGCHANDLE* type, tagGCHANDLE* handle, LOCALP* args) {
    return BridgeModule._Cast(sdyalog, code, type, handle, args);
  }

  /// <summary>
  /// If the saved object is not an Exception, the as cast hands null to _DisplayException. The
  /// result is always 1.
  /// </summary>
  static int DisplayException(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, int debug) {
    BridgeModule._DisplayException(sdyalog, BridgeModule.GetSavedObject(handle) as Exception, debug);
    return 1;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  static bool IsNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ac, char* name) {
    return BridgeModule._IsNamespace(sdyalog, ac, name);
  }

  /// <summary>
  /// Copies the null-terminated native string into a managed string before the lookup;
  /// InstallMetaDataForType and ReadUnicodeFile below do the same.
  /// </summary>
  static int IsTypeOrNamespace(void* pThis, sTelsalinInterfaces* sdyalog, char* list) {
    return BridgeModule._IsTypeOrNamespace(new string(list));
  }

  static int Compact(void* pThis, sTelsalinInterfaces* sdyalog) {
    return BridgeModule._Compact();
  }
  static int ListAllMetaData(void* pThis, sTelsalinInterfaces* sdyalog) {
    return BridgeModule._ListAllMetaData(sdyalog);
  }
  static int InstallMetaDataForType(void* pThis, sTelsalinInterfaces* sdyalog, char* type) {
    return BridgeModule._InstallMetaDataForType(sdyalog, new string(type));
  }
  static int SameReference(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* id1, tagGCHANDLE* id2) {
    return BridgeModule._SameReference(id1, id2);
  }
  static Pocket* ReadUnicodeFile(void* pThis, sTelsalinInterfaces* sdyalog, char* file, int bytes_to_read) {
    return BridgeModule._ReadUnicodeFile(sdyalog, new string(file), bytes_to_read);
  }
  /// <summary>
  /// Returns a second handle for the same saved object through DupSavedObject; each handle is
  /// released separately through Destroy.
  /// </summary>
  static tagGCHANDLE* DupHandle(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) {
    return BridgeModule.DupSavedObject(handle);
  }
  static int InSysError(void* pThis, sTelsalinInterfaces* sdyalog, int code, int err) {
    BridgeModule._InSysError(sdyalog, code);
    return 1;
  }
  static int Break(void* pThis, sTelsalinInterfaces* sdyalog, char* str) {
    var s = new string(str);
    Debugger.Break();
    return 1;
  }
  static int SortRefArray(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE** handles, ulong len, int up) {
    return BridgeModule._SortRefArray(sdyalog, handles, len, up);
  }
  static int InUse(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) {
    return (int)BridgeModule.IsAllocated(handle);
  }

  /// <summary>
  /// ptrs is passed straight on with the WORKSPACEINFO block, and the handle from _NewWorkspace
  /// becomes the root that NewNamespace and the Emit callbacks take as ws or hWS.
  /// </summary>
  static tagGCHANDLE* NewWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, WORKSPACEINFO* info, long ptrs) {
    return BridgeModule._NewWorkspace(sdyalog, info, ptrs);
  }
  static int NewCoreExe(void* pThis, sTelsalinInterfaces* sdyalog, WORKSPACEINFO* info, long ptrs) {
    return 0;
  }
  static int EmitFunction(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, char* name, LOCALP* Info) {
    return BridgeModule._EmitFunction(ws, ns, name, Info);
  }
  static int EmitField(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, NETFIELDINFO* fld) {
    return BridgeModule._EmitField(ws, ns, fld);
  }
  static int EmitEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* ws, tagGCHANDLE* ns, LOCALP* event_t) {
    return BridgeModule._EmitEvent(ws, ns, event_t);
  }
  static int RaiseEvent(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args) {
    return BridgeModule._RaiseEvent(sdyalog, handle, name, args);
  }

  static int GetEventArgs(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name, LOCALP* args, tagGCHANDLE** iargs, tagGCHANDLE** imethod) {
    return BridgeModule._GetEventArgs(sdyalog, handle, name, args, iargs, imethod);
  }

  static tagGCHANDLE* NewNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hWS, NAMESPACEINFO* info) {
    return BridgeModule._NewNamespace(hWS, info);
  }

  /// <summary>
  /// Completes the emit sequence begun by NewWorkspace and NewNamespace; FinalizeNamespace does the
  /// same for one namespace. EmitDestroy frees the emit handle afterwards.
  /// </summary>
  static tagGCHANDLE* FinalizeWorkspace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, WORKSPACEINFO* info) {
    return BridgeModule._FinalizeWorkspace(hEmit, info);
  }
  static int FinalizeNamespace(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit, NAMESPACEINFO* info) {
    return BridgeModule._FinalizeNamespace(hEmit, info);
  }
  /// <summary>
  /// Frees the emit handle the same way Destroy does, but returns nothing to native code.
  /// </summary>
  static void EmitDestroy(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* hEmit) {
    BridgeModule.DestroyHandle(hEmit);
  }

  /// <summary>
  /// Creates an enumerator handle over the saved object. EnumeratorGetNext and EnumeratorGetAll
  /// then read from that handle into lp.
  /// </summary>
  static tagGCHANDLE* EnumeratorCreate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle) {
    return BridgeModule._EnumeratorCreate(handle);
  }
  static int EnumeratorGetNext(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp) {
    return BridgeModule._EnumeratorGetNext(sdyalog, handle, lp);
  }
  static int EnumeratorGetAll(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, LOCALP* lp) {
    return BridgeModule._EnumeratorGetAll(sdyalog, handle, lp);
  }
  static int _Sync(void* pThis, sTelsalinInterfaces* sdyalog, void* s) {
    return 0;
  }

  static tagGCHANDLE* GetBaseImplementation(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, tagGCHANDLE* type) {
    return BridgeModule._GetBaseImplementation(sdyalog, handle, type);
  }

  /// <summary>
  /// Reports 1 whatever _EmitClearAppDomain does.
  /// </summary>
  static int ClearAppDomain(void* pThis, sTelsalinInterfaces* sdyalog) {
    BridgeModule._EmitClearAppDomain();
    return 1;
  }

  static int GetNthStackSection(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, int n) {
    return BridgeModule._GetNthStackSection(sdyalog, lp, n);
  }

  /// <summary>
  /// The object is copied into lp before the handle is destroyed, so it is still reachable while it
  /// is converted. The conversion result is returned even when the handle is freed. The handle is
  /// kept when destroy is 0.
  /// </summary>
  static int delObjectToPock(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* handle, int destroy) {
    int result = BridgeModule.ObjectToPock(sdyalog, BridgeModule.GetSavedObject(handle), lp);
    if (destroy != 0) {
      BridgeModule.DestroyHandle(handle);
    }
    return result;
  }
  /// <summary>
  /// Not part of the delegate table; it only forwards to BridgeModule.WinForms_Init.
  /// </summary>
  static void WinForms_InitInDomain() {
    BridgeModule.WinForms_Init();
  }

  static long GetThunksAndStick() {
    return Thunks;
  }

  /// <summary>
  /// FindMethodMatch, FindBaseConstructorMatch and FindPropMatch each pass one NET_FROM_APL block
  /// to their BridgeModule counterpart and return its result.
  /// </summary>
  static int FindMethodMatch(void* pThis, sTelsalinInterfaces* sdyalog, NET_FROM_APL* from_apl) {
    return BridgeModule._FindMethodMatch(sdyalog, from_apl);
  }

  static int FindBaseConstructorMatch(void* pThis, sTelsalinInterfaces* sdyalog, NET_FROM_APL* from_apl) {
    return BridgeModule._FindBaseConstructorMatch(sdyalog, from_apl);
  }

  static int FindPropMatch(void* pThis, sTelsalinInterfaces* sdyalog, NET_FROM_APL* from_apl) {
    return BridgeModule._FindPropMatch(sdyalog, from_apl);
  }

  static int CreateNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* map) {
    return BridgeModule._CreateNetThread(sdyalog, map);
  }
  /// <summary>
  /// del is passed on unchanged with the map pointer; the interface pointer is not forwarded.
  /// </summary>
  static int AbortNetThread(void* pThis, sTelsalinInterfaces* sdyalog, void* map, int del) {
    return BridgeModule._AbortNetThread(map, del);
  }

  /// <summary>
  /// Runs on DomainUnload and calls each registered disposer in the order it was added.
  /// </summary>
  static void unload_domain(object sender, EventArgs e) {
    foreach (INamespaceDisposer ns in NamespaceDisposers) {
      ns.DisposeOfNamespace();
    }

    *(long*)Thunks = 0;
  }

  static void SetThunks(long dummy) {
  }

  /// <summary>
  /// Fills lp through _DumpObjectsToPocket and always reports 0.
  /// </summary>
  static int DumpObjectsToPocket(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp) {
    BridgeModule._DumpObjectsToPocket(sdyalog, lp);
    return 0;
  }

  /// <summary>
  /// Fills the delegate holder and passes every delegate, in a fixed positional order, to
  /// BridgeModule.bgv, which returns the table address kept in Thunks. The order of arguments in the bgv
  /// call is the contract with the native side, so any new callback must go into the same slot on
  /// both sides, and the final 0 argument must stay last.
  /// </summary>
  static void InternalSetThunks() {
    // The single block from BridgeModule.@new(1) is passed as the first bgv argument below.
    var AppDomainThunks = (AppDomainThunksNative*)BridgeModule.@new(1);
    // The order of these assignments does not matter, since they only store delegates; only the
    // order of the bgv arguments reaches native code.
    Fns.doGetVersion = doGetVersion;
    Fns.MakeGenericType = MakeGenericType;
    Fns.SendOutput = SendOutput;
    Fns.OutputDebugText = OutputDebugText;
    Fns.ReleaseSemaphore = ReleaseSemaphore;
    Fns.DumpObjectsToPocket = DumpObjectsToPocket;
    Fns.CallDispose = CallDispose;
    Fns.GetAppDomainHandle = GetAppDomainHandle;
    Fns.DataBoundSendChanged = DataBoundSendChanged;
    Fns.NewDataBoundHandler = NewDataBoundHandler;
    Fns.CreateTypedDelegate = CreateTypedDelegate;
    Fns.SenseSearch = SenseSearch;
    Fns.GetDataTableContents = GetDataTableContents;
    Fns.SetDataTableContents = SetDataTableContents;
    Fns.NetControlGetIUnknown = NetControlGetIUnknown;
    Fns.NetControlLoad = NetControlLoad;
    Fns.ClassImplementsMember = ClassImplementsMember;
    Fns.SetUnicodeTable = SetUnicodeTable;
    Fns.CheckThreadAbort = CheckThreadAbort;
    Fns.FindOverrideTargets = FindOverrideTargets;
    Fns.GetMemberFlags = GetMemberFlags;
    Fns.GetClassTree = GetClassTree;
    Fns.GetMyType = GetMyType;
    Fns.FindNetDefaultProp = FindNetDefaultProp;
    Fns.SetDefaultProperty = SetDefaultProperty;
    Fns.GetDefaultProperty = GetDefaultProperty;
    Fns.GetMembers = GetMembers;
    Fns.GetControlHandle = GetControlHandle;
    Fns.RemoveAllEvents = RemoveAllEvents;

    Fns.ExitApplication = ExitApplication;

    Fns.SetThunks = SetThunks;
    Fns.AbortNetThread = AbortNetThread;
    Fns.CreateNetThread = CreateNetThread;
    Fns.delPockToTypes = delPockToTypes;
    Fns.delPockToType = delPockToType;
    Fns.FindPropMatch = FindPropMatch;
    Fns.FindBaseConstructorMatch = FindBaseConstructorMatch;
    Fns.FindMethodMatch = FindMethodMatch;
    Fns.delObjectToPock = delObjectToPock;
    Fns.GetNthStackSection = GetNthStackSection;
    Fns.ClearAppDomain = ClearAppDomain;
    Fns.GetBaseImplementation = GetBaseImplementation;
    Fns.RunmOperator = RunmOperator;
    Fns.RunOperator = RunOperator;
    Fns.EnumeratorGetAll = EnumeratorGetAll;
    Fns.EnumeratorGetNext = EnumeratorGetNext;
    Fns.EnumeratorCreate = EnumeratorCreate;
    Fns.EmitDestroy = EmitDestroy;
    Fns.SortRefArray = SortRefArray;
    Fns.GetConstructors = GetConstructors;
    Fns.Break = Break;
    Fns.InSysError = InSysError;
    Fns.doToString = doToString;
    Fns._Sync = _Sync;
    Fns.DupHandle = DupHandle;
    Fns.ReadUnicodeFile = ReadUnicodeFile;
    Fns.GetTypeOf = GetTypeOf;
    Fns.SameReference = SameReference;
    Fns.GetExceptionMessage = GetExceptionMessage;
    Fns.DisplayException = DisplayException;
    Fns.InUse = InUse;
    Fns.InstallMetaDataForType = InstallMetaDataForType;
    Fns.ListAllMetaData = ListAllMetaData;
    Fns.Compact = Compact;
    Fns.Cast = Cast;
    Fns.LoadAssemblies = LoadAssemblies;
    Fns.LoadAssembly = LoadAssembly;
    Fns.BridgeStop = BridgeStop;
    Fns.ExecuteMethod = ExecuteMethod;
    Fns.GetMethodDisplayForm = GetMethodDisplayForm;
    Fns.CallBaseConstructor = CallBaseConstructor;
    Fns.CreateException = CreateException;
    Fns.CreateTelsalinException = CreateTelsalinException;
    Fns.FinalizeWorkspace = FinalizeWorkspace;
    Fns.FinalizeNamespace = FinalizeNamespace;

    Fns.GetEventArgs = GetEventArgs;
    Fns.RaiseEvent = RaiseEvent;
    Fns.EmitEvent = EmitEvent;
    Fns.EmitField = EmitField;
    Fns.EmitFunction = EmitFunction;
    Fns.NewNamespace = NewNamespace;
    Fns.NewCoreExe = NewCoreExe;
    Fns.NewWorkspace = NewWorkspace;
    Fns.IsTypeOrNamespace = IsTypeOrNamespace;
    Fns.IsNamespace = IsNamespace;
    Fns.IsType = IsType;
    Fns.SetField = SetField;
    Fns.GetField = GetField;
    Fns.GetEventHandler = GetEventHandler;
    Fns.SetEventHandlerWeak = SetEventHandlerWeak;
    Fns.SetProperty = SetProperty;
    Fns.GetProperty = GetProperty;
    Fns.GetDesc = GetDesc;
    Fns.Destroy = Destroy;
    Fns.IsInterfaceMethod = IsInterfaceMethod;
    Fns.IsMember = IsMember;
    Fns.GetTypeBuilder = GetTypeBuilder;
    Fns.GetTypeFlags = GetTypeFlags;
    Fns.NameIsEvent = NameIsEvent;
    Fns.Load = Load;
    Fns.GetBridgeInfo = GetBridgeInfo;
    // The bgv arguments follow the assignment block above exactly in reverse: GetBridgeInfo first,
    // doGetVersion last before the trailing 0. Keeping that mirror makes it easy to check that a
    // new callback sits in the same slot in both places.
    Thunks = BridgeModule.bgv(AppDomainThunks, 0, Fns.GetBridgeInfo, Fns.Load, Fns.NameIsEvent, Fns.GetTypeFlags, Fns.GetTypeBuilder, Fns.IsMember, Fns.IsInterfaceMethod, Fns.Destroy, Fns.GetDesc, Fns.GetProperty,
                         Fns.SetProperty, Fns.SetEventHandlerWeak, Fns.GetEventHandler, Fns.GetField, Fns.SetField, Fns.IsType,
                         Fns.IsNamespace, Fns.IsTypeOrNamespace, Fns.NewWorkspace, Fns.NewCoreExe, Fns.NewNamespace, Fns.EmitFunction, Fns.EmitField, Fns.EmitEvent, Fns.RaiseEvent, Fns.GetEventArgs, Fns.FinalizeNamespace, Fns.FinalizeWorkspace, Fns.CreateTelsalinException, Fns.CreateException, Fns.CallBaseConstructor, Fns.GetMethodDisplayForm, Fns.ExecuteMethod, Fns.BridgeStop, Fns.LoadAssembly, Fns.LoadAssemblies, Fns.Cast,
                         Fns.Compact, Fns.ListAllMetaData, Fns.InstallMetaDataForType, Fns.InUse, Fns.DisplayException, Fns.GetExceptionMessage, Fns.SameReference, Fns.GetTypeOf, Fns.ReadUnicodeFile, Fns.DupHandle,
                         Fns._Sync, Fns.doToString, Fns.InSysError, Fns.Break, Fns.GetConstructors, Fns.SortRefArray, Fns.EmitDestroy, Fns.EnumeratorCreate, Fns.EnumeratorGetNext, Fns.EnumeratorGetAll, Fns.RunOperator, Fns.RunmOperator,
                         Fns.GetBaseImplementation, Fns.ClearAppDomain, Fns.GetNthStackSection, Fns.delObjectToPock, Fns.FindMethodMatch, Fns.FindBaseConstructorMatch, Fns.FindPropMatch, Fns.delPockToType, Fns.delPockToTypes, Fns.CreateNetThread, Fns.AbortNetThread, Fns.SetThunks, Fns.ExitApplication, Fns.RemoveAllEvents, Fns.GetControlHandle,
                         Fns.GetMembers, Fns.GetDefaultProperty, Fns.SetDefaultProperty, Fns.FindNetDefaultProp, Fns.GetMyType, Fns.GetClassTree, Fns.GetMemberFlags, Fns.FindOverrideTargets, Fns.CheckThreadAbort, Fns.SetUnicodeTable, Fns.ClassImplementsMember, Fns.NetControlLoad,
                         Fns.NetControlGetIUnknown, Fns.SetDataTableContents, Fns.GetDataTableContents, Fns.SenseSearch, Fns.CreateTypedDelegate, Fns.NewDataBoundHandler, Fns.DataBoundSendChanged, Fns.GetAppDomainHandle, Fns.CallDispose,
                         Fns.DumpObjectsToPocket, Fns.ReleaseSemaphore, Fns.OutputDebugText, Fns.SendOutput, Fns.MakeGenericType, Fns.doGetVersion, 0);
  }

  /// <summary>
  /// string.Compare with no options is case-sensitive, and requires the whole requested name to
  /// equal one of the two strings. Only such exact requests are answered; any other name returns
  /// null, so the runtime's normal failure path follows.
  /// </summary>
  static Assembly assembly_resolve(object sender, ResolveEventArgs args) {
    var n = args.Name;
    if (0 == string.Compare(n, "Telsalin.Bridge")) {
      return Assembly.GetExecutingAssembly();
    } else if (0 == string.Compare(n, "TelsalinActiveWorkspace")) {
      // The workspace assembly is created on the first request and cached in _activeWS, so later
      // requests get the same builder instead of a new assembly.
      if (_activeWS == null) {
        var aname = new AssemblyName();
        aname.Name = "TelsalinActiveWorkspace";
        // Run access gives an assembly that can execute but cannot be saved. A module with the
        // same name is defined right away so the assembly is ready to hold types.
        _activeWS = AppDomain.CurrentDomain.DefineDynamicAssembly(aname, AssemblyBuilderAccess.Run);
        _activeWS.DefineDynamicModule(aname.Name);
      }
      return _activeWS;
    } else
      return null;
  }

  /// <summary>
  /// Declines every type request by returning null.
  /// </summary>
  static Assembly type_resolve(object sender, ResolveEventArgs args) {
    return null;
  }
  /// <summary>
  /// Filled lazily by assembly_resolve and reused for the rest of the domain's life.
  /// </summary>
  static AssemblyBuilder _activeWS = null;
  /// <summary>
  /// Filled by AddNamespaceToDisposeList and walked by unload_domain.
  /// </summary>
  static List<INamespaceDisposer> NamespaceDisposers = new List<INamespaceDisposer>();

  /// <summary>
  /// Runs once, before the first use of any static member. The callback table is registered before
  /// the domain events are hooked. If InternalSetThunks throws, the type fails to initialize, and
  /// every later access throws TypeInitializationException.
  /// </summary>
  static AppDomainThunksImplementation() {
    InternalSetThunks();
    AppDomain.CurrentDomain.DomainUnload += new EventHandler(unload_domain);
    AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(assembly_resolve);
    AppDomain.CurrentDomain.TypeResolve += new ResolveEventHandler(type_resolve);
  }
}

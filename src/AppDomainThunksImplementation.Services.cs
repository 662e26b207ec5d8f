public unsafe partial class AppDomainThunksImplementation {
  /// <summary>
  /// These thunks drop pThis before forwarding. Most pass sdyalog on, but GetTypeOf,
  /// GetExceptionMessage and GetBridgeInfo drop it as well.
  /// </summary>
  static int SendOutput(void* pThis, sTelsalinInterfaces* sdyalog, int* sp, int len) {
    return BridgeModule.SendOutput(sdyalog, sp, len);
  }
  static int CreateTypedDelegate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* t, LOCALP* lp, int flags) {
    return BridgeModule.CreateTypedDelegate(sdyalog, t, lp, flags);
  }
  static int SetUnicodeTable(void* pThis, sTelsalinInterfaces* sdyalog, char* table) {
    return BridgeModule.SetUnicodeTable(sdyalog, table);
  }
  static tagGCHANDLE* delPockToTypes(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise) {
    return BridgeModule.delPockToTypes(sdyalog, lp, type, raise);
  }
  static tagGCHANDLE* delPockToType(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise) {
    return BridgeModule.delPockToType(sdyalog, lp, type, raise);
  }
  static int RunmOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hr, int fn) {
    return BridgeModule.RunmOperator(sdyalog, args, hr, fn);
  }
  static int RunOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* res, int fn) {
    return BridgeModule.RunOperator(sdyalog, args, hl, hr, res, fn);
  }
  static tagGCHANDLE* GetTypeOf(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name) {
    return BridgeModule.GetTypeOf(handle, name);
  }
  static int GetExceptionMessage(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* cp, uint elsize, int mlen) {
    return BridgeModule.GetExceptionMessage(handle, cp, elsize, mlen);
  }
  static uint GetBridgeInfo(void* pThis, sTelsalinInterfaces* sdyalog, BRIDGE_INFO* info) {
    return BridgeModule.GetBridgeInfo(info);
  }
  /// <summary>
  /// After this, the next resolve of the workspace name defines a new dynamic assembly instead of
  /// returning the cached builder.
  /// </summary>
  internal static void ClearActiveWorkspace() {
    _activeWS = null;
  }
}

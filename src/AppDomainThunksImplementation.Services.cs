public unsafe partial class AppDomainThunksImplementation {
  static int SendOutput(void* pThis, sTelsalinInterfaces* sdyalog, int* sp, int len) {
    return Module1.SendOutput(sdyalog, sp, len);
  }
  static int CreateTypedDelegate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* t, LOCALP* lp, int flags) {
    return Module1.CreateTypedDelegate(sdyalog, t, lp, flags);
  }
  static int SetUnicodeTable(void* pThis, sTelsalinInterfaces* sdyalog, char* table) {
    return Module1.SetUnicodeTable(sdyalog, table);
  }
  static tagGCHANDLE* delPockToTypes(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise) {
    return Module1.delPockToTypes(sdyalog, lp, type, raise);
  }
  static tagGCHANDLE* delPockToType(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise) {
    return Module1.delPockToType(sdyalog, lp, type, raise);
  }
  static int RunmOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hr, int fn) {
    return Module1.RunmOperator(sdyalog, args, hr, fn);
  }
  static int RunOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* res, int fn) {
    return Module1.RunOperator(sdyalog, args, hl, hr, res, fn);
  }
  static tagGCHANDLE* GetTypeOf(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name) {
    return Module1.GetTypeOf(handle, name);
  }
  static int GetExceptionMessage(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* cp, uint elsize, int mlen) {
    return Module1.GetExceptionMessage(handle, cp, elsize, mlen);
  }
  static uint GetBridgeInfo(void* pThis, sTelsalinInterfaces* sdyalog, BRIDGE_INFO* info) {
    return Module1.GetBridgeInfo(info);
  }
  internal static void ClearActiveWorkspace() {
    _activeWS = null;
  }
}

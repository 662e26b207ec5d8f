using System;

public unsafe partial class AppDomainThunksImplementation {
  static int SendOutput(void* pThis, sTelsalinInterfaces* sdyalog, int* sp, int len) {
    throw new NotImplementedException();
  }
  static int CreateTypedDelegate(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* t, LOCALP* lp, int flags) {
    throw new NotImplementedException();
  }
  static int SetUnicodeTable(void* pThis, sTelsalinInterfaces* sdyalog, char* table) {
    throw new NotImplementedException();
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
    throw new NotImplementedException();
  }
  static uint GetBridgeInfo(void* pThis, sTelsalinInterfaces* sdyalog, BRIDGE_INFO* info) {
    throw new NotImplementedException();
  }
}

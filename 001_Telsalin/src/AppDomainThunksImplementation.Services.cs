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
    throw new NotImplementedException();
  }
  static tagGCHANDLE* delPockToType(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* lp, tagGCHANDLE* type, int raise) {
    throw new NotImplementedException();
  }
  static int RunmOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hr, int fn) {
    throw new NotImplementedException();
  }
  static int RunOperator(void* pThis, sTelsalinInterfaces* sdyalog, LOCALP* args, tagGCHANDLE* hl, tagGCHANDLE* hr, LOCALP* res, int fn) {
    throw new NotImplementedException();
  }
  static tagGCHANDLE* GetTypeOf(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* name) {
    throw new NotImplementedException();
  }
  static int GetExceptionMessage(void* pThis, sTelsalinInterfaces* sdyalog, tagGCHANDLE* handle, char* cp, uint elsize, int mlen) {
    throw new NotImplementedException();
  }
  static uint GetBridgeInfo(void* pThis, sTelsalinInterfaces* sdyalog, BRIDGE_INFO* info) {
    throw new NotImplementedException();
  }
}

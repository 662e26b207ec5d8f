using System;
using System.Collections;
using System.Reflection;

internal static unsafe partial class Module1
{
	internal static sTelsalinInterfaces* LoadDataLibrary(string ws, string data) { throw new NotImplementedException(); }
	internal static int SyncDoDataBind(sTelsalinInterfaces* s, int action, ref int id, ref int token, string name, int i, int n, Type t, ref object value) { throw new NotImplementedException(); }
	internal static int SyncDoDataBind(sTelsalinInterfaces* s, int action, ref int id, ref int token, int row, int* pick, int npick, Type t, ref object value) { throw new NotImplementedException(); }
	internal static long WinFormsGetControlHandle(object o) { throw new NotImplementedException(); }
	internal static void WinForms_Init() { throw new NotImplementedException(); }
	internal static int _DataBoundSendChanged(sTelsalinInterfaces* s, tagGCHANDLE* h, DATA_HANDLER_UPDATE* info) { throw new NotImplementedException(); }
	internal static int _GetDataTableContents(sTelsalinInterfaces* s, tagGCHANDLE* h, LOCALP* data, LOCALP* flags) { throw new NotImplementedException(); }
	internal static int _NetControlGetIUnknown(sTelsalinInterfaces* s, tagGCHANDLE* h, IUnknown** ptr) { throw new NotImplementedException(); }
	internal static tagGCHANDLE* _NetControlLoad(sTelsalinInterfaces* s, tagGCHANDLE* ac, char* name, LOCALP* args, tagGCHANDLE** inner) { throw new NotImplementedException(); }
	internal static int _NewDataBoundHandler(sTelsalinInterfaces* s, DATA_HANDLER_INFO* info) { throw new NotImplementedException(); }
	internal static int _SetDataTableContents(sTelsalinInterfaces* s, tagGCHANDLE* h, LOCALP* data, LOCALP* flags) { throw new NotImplementedException(); }
}

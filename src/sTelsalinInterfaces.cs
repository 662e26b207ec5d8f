/// <summary>
/// Groups six interface pointers, a critical-section pointer, a handle pointer, a raw hDll pointer
/// and two int fields; nearly every delegate type receives it by pointer.
/// </summary>
public struct sTelsalinInterfaces {
    public unsafe IDYALOG* telsalin;
    public unsafe IDYALOGOBJECTS* objects;
    public unsafe IDYALOGMEMORYMANAGER* memory;
    public unsafe IDYALOGTRANSLATE* trans;
    public unsafe IDYALOGSYNC* sync;
    public unsafe IDYALOGMETADATA* meta;
    public unsafe _RTL_CRITICAL_SECTION* semap;
    public unsafe tagGCHANDLE* interpreter;
    public unsafe void* hDll;
    public int syserror;
    public int unloaded;
}

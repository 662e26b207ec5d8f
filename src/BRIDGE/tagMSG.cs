using System.Runtime.InteropServices;


namespace BRIDGE
{
    /// <summary>
    /// Struct for message exchange across windows.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 48)] 
    unsafe struct tagMSG 
    {
        /// <summary>
        /// The explicit Size of 48 bytes sets the layout; this field only stops the struct from
        /// being empty.
        /// </summary>
        long filler;
    }
}

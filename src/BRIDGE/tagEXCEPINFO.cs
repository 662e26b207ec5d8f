using System.Runtime.InteropServices;

namespace BRIDGE
{
    /// <summary>
    /// Struct for telling a COM client an error occurred.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Size = 64)] 
    unsafe struct tagEXCEPINFO 
    {
        /// <summary>
        /// The explicit Size of 64 bytes fixes the layout; this one field only keeps the struct
        /// from being empty.
        /// </summary>
        long filler;
    }
}

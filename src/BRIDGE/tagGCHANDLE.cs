global using BRIDGE;
using System;
using System.Runtime.InteropServices;

namespace BRIDGE
{
    [StructLayout(LayoutKind.Sequential, Size = 72)] // GC handle. allows communication of objects.
    unsafe public struct tagGCHANDLE
    {
        /// <summary>
        /// The explicit Size of 72 bytes sets the footprint; this field only stops the struct from
        /// being empty.
        /// </summary>
        long filler;
    }
}

/*
 * Declares opaque fixed-size structs whose contents managed code never reads. Each StructLayout
 * Size sets the exact byte count, and the single private field only sets the alignment. The
 * structs can therefore be embedded, pointed to or placed in arrays with native spacing while
 * exposing no members.
 */
using System.Runtime.InteropServices;

/// <summary>
/// Size = 28 with an int field gives a 28-byte struct aligned to 4. Both sizeof and marshalling
/// report 28, and array elements sit 28 bytes apart.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct _DEVICE_DSM_DEFINITION {
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 28)]
internal struct _DEVICE_MANAGE_DATA_SET_ATTRIBUTES {
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
internal struct _DEVICE_MANAGE_DATA_SET_ATTRIBUTES_OUTPUT {
    private int data;
}

/// <summary>
/// The long field forces 8-byte alignment for this 16-byte block when it is embedded in a
/// sequential layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EVENT_DATA_DESCRIPTOR {
    private long data;

    /// <summary>
    /// The four Union types and their Parts types are only nested declarations. They add no bytes
    /// to _EVENT_DATA_DESCRIPTOR, which stays 16 bytes. Each Union is 4 bytes with its int at
    /// offset 0.
    /// </summary>
    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal struct Union1 {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct Parts {
            private short value;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal struct Union2 {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct Parts {
            private short value;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal struct Union3 {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct Parts {
            private short value;
        }
    }

    [StructLayout(LayoutKind.Explicit, Size = 4)]
    internal struct Union4 {
        [FieldOffset(0)]
        private int value;

        [StructLayout(LayoutKind.Sequential, Size = 4)]
        internal struct Parts {
            private short value;
        }
    }
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EVENT_DESCRIPTOR {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _EXCEPTION_POINTERS {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _GUID {
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 112)]
internal struct _KDHELP64 {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _Mbstatet {
    private int data;
}

/// <summary>
/// With a short field, this 136-byte block aligns only to 2, the weakest alignment among the
/// top-level structs here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 136)]
internal struct _OFSTRUCT {
    private short data;
}

/// <summary>
/// This struct is public because the public sTelsalinInterfaces exposes a public
/// _RTL_CRITICAL_SECTION* field. C# rejects a public field whose type is less accessible than the
/// field itself.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
public struct _RTL_CRITICAL_SECTION {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct _SECURITY_ATTRIBUTES {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct _TP_CALLBACK_ENVIRON_V3 {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _WTA_OPTIONS {
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __crt_locale_data_public {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __crt_locale_pointers {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct __s_GUID {
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _iobuf {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct _ldiv_t {
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 16)]
internal struct _lldiv_t {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct _stat64i32 {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 20)]
internal struct _tagpropertykey {
    private int data;
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeOpaque {
    private long data;
}

/// <summary>
/// stat has the same 48-byte size and 8-byte alignment as _stat64i32 above.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 48)]
internal struct stat {
    private long data;
}

[StructLayout(LayoutKind.Sequential, Size = 24)]
internal struct tagDISPPARAMS {
    private long data;
}

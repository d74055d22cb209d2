/*
 * Defines a packed fixed-size record: signature and version bytes, length and root position,
 * compound flags, a checksum and reserved bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace GalnoRix
{
    /// <summary>
    /// Pack 1 leaves no padding, so the size is 16+8+4+4+4+8+20 = 64 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct TPersistentData
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public Byte[] Signature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public Byte[] Version;
        public int Length;
        public int RootStartPos;
        [MarshalAs(UnmanagedType.U4)]
        public TCompoundFlags Flags;
        public Int64 Checksum;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 20)]
        public Byte[] Reserved;
    }
}

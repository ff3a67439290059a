/*
 * Describes a native record of four 32-bit unsigned header fields followed by an inline block of
 * 101 integers, 420 bytes when marshaled.
 */
using System.Runtime.InteropServices;

namespace melbeRel
{
    /// <summary>
    /// Structs default to sequential layout, so the field order sets the marshaled offsets.
    /// </summary>
    internal struct WMI_BRIGHTNESS_LEVELS
    {
        [MarshalAs(UnmanagedType.U4)]
        public int cbSize;
        [MarshalAs(UnmanagedType.U4)]
        public uint SrvcType;
        [MarshalAs(UnmanagedType.U4)]
        public uint result;
        [MarshalAs(UnmanagedType.U4)]
        public uint count;
        // WMI_MAX_CUSTOM_BRIGHTNESS_LEVEL_COUNT = 101, so array on 
        // bytes is 101 * sizeof(unsigned int) = 101 * 4 = 404
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 101, ArraySubType = UnmanagedType.I4)]
        public int[] levels;
    }
}

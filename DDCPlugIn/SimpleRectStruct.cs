/*
 * Stores a rectangle's offset and size as four integers in native-compatible memory layout.
 */
using System.Runtime.InteropServices;

namespace DDCPlugIn
{
    /// <summary>
    /// Reordering fields changes the marshalled layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 4)]
    public struct SimpleRectStruct
    {
        public int iXOffset;
        public int iYOffset;
        public int iWidth;
        public int iHeight;
    }
}

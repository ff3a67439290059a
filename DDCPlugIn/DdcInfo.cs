using System;

namespace DDCPlugIn
{
    /// <summary>
    /// The data of one detected display, handed on in one piece.
    /// </summary>
    [Serializable]
    public class DdcInfo
    {
        public uint DispId;
        /// <summary>
        /// The EDID text items, each in the slot of its EDID_INFO.
        /// </summary>
        public string[] EdidInfo = new string[6];
        public byte[] Edid;
        public string Caps;
    }
}

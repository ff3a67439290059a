using System;

namespace DDCPlugIn
{
    /// <summary>
    /// The data of one detected display, handed on in one piece.
    /// </summary>
    [Serializable]
    public class DdcInfo
    {
    }
}

using System;

namespace DDCPlugIn
{
    /// <summary>
    /// None of the graphics drivers that the SDK was offered is the machine's.
    /// </summary>
    public class NoSupportedDriversFoundException : Exception
    {
        public NoSupportedDriversFoundException(Exception inner)
            : base("No supported display driver was found", inner)
        {
        }
    }
}

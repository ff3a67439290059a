using System;
using System.Diagnostics;

namespace DTuneInterface
{
    /// <summary>
    /// The shared log of all parts, written through Trace so a host picks its own listeners.
    /// </summary>
    public static class pdiLog
    {
        public static void Add(string message)
        {
            Trace.WriteLine(message);
        }

        public static void Add(Exception ex)
        {
            Trace.WriteLine(ex.ToString());
        }

        public static void Info(string format, params object[] args)
        {
            Trace.WriteLine(string.Format(format, args));
        }
    }
}

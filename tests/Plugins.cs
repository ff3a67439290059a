using System;
using System.IO;
using System.Linq;

using DDCPlugIn;
using Xunit;

// The SDK stand-in, the registry and the screen mode are one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the plug-ins as the example host does, against the stand-in's data.
    /// </summary>
    internal static class Plugins
    {
        public static DDCMgr Start()
        {
            return (DDCMgr)Host.Program.StartPlugins()[0];
        }

        /// <summary>
        /// Runs with the stand-in's data changed by edit.
        /// </summary>
        public static void WithData(Func<string, string> edit, Action run)
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, edit(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "monitors.txt"))));
            Environment.SetEnvironmentVariable("PDISDK_MONITORS", file);
            try
            {
                run();
            }
            finally
            {
                Environment.SetEnvironmentVariable("PDISDK_MONITORS", null);
                File.Delete(file);
            }
        }

        /// <summary>
        /// The stand-in's data with its two monitors in the other order.
        /// </summary>
        public static string SwapMonitors(string data)
        {
            string[] parts = data.Split(new[] { "\nmonitor\n" }, StringSplitOptions.None);
            return string.Join("\nmonitor\n", parts[0], parts[2], parts[1]);
        }

        public static int MonitorValue(int dispId, int code)
        {
            int min = 0;
            int max = 0;
            int current = 0;
            SdkWrapper.WrDDCGetRangeRtn(dispId, code, ref min, ref max, ref current);
            return current;
        }
    }
}

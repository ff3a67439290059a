/*
 * Builds the DDC, display mode and preferred-resolution plug-ins on one shared DDCMgr and
 * registers all three before starting any. It then prints the enumeration message, each detected
 * display's EDID names, and each control with its range or labels. Last, it stops the plug-ins.
 * DDCMgr is first in the list, so it starts before the two plug-ins that read its display data.
 */
using System;
using System.Collections.Generic;

using DDCPlugIn;
using DTuneInterface.Plugin;
using DTuneInterface.VM;

namespace Host
{
    /// <summary>
    /// Example host: creates the plug-ins, fills the registry that the view models read, starts
    /// them, prints what the DDC plug-in found and stops them.
    /// </summary>
    public static class Program
    {
        public static List<IPlugin> StartPlugins()
        {
            DDCMgr ddc = new DDCMgr();
            List<IPlugin> plugins = new List<IPlugin> { ddc, new DisplayModeManager(ddc), new SCP(ddc) };
            foreach (IPlugin plugin in plugins)
            {
                VMProvider.Instance.Register(plugin);
            }
            foreach (IPlugin plugin in plugins)
            {
                plugin.Start();
            }
            return plugins;
        }

        public static void Main()
        {
            List<IPlugin> plugins = StartPlugins();
            // The cast relies on DDCMgr being first in the list that StartPlugins builds.
            DDCMgr ddc = (DDCMgr)plugins[0];
            Console.WriteLine(ddc.GetData("EnumProgressMsg").Value);
            foreach (DdcInfo info in ddc.DdcInfos)
            {
                Console.WriteLine("Display {0}: {1}, manufacturer {2}, serial number {3}", info.DispId,
                    info.EdidInfo[(int)EDID_INFO.displayName], info.EdidInfo[(int)EDID_INFO.manufacturer],
                    info.EdidInfo[(int)EDID_INFO.serialNumber]);
            }
            Console.WriteLine("Controls of the first display:");
            foreach (VCPWraper control in ddc.Wrapers)
            {
                // A control with a Max is shown as a range; otherwise its Values are joined as the
                // list of labels.
                string range = (control.Max != null) ? string.Format("range {0}..{1}", control.Min, control.Max)
                    : "labels " + string.Join(", ", (IEnumerable<string>)control.Values);
                // A control that is not valid prints only its code; string.Format ignores the
                // extra arguments.
                Console.WriteLine(control.IsValid ? "  VCP {0:X2}: {1} ({2})" : "  VCP {0:X2}: not on this display",
                    control.CMD, control.Label, range);
            }
            foreach (IPlugin plugin in plugins)
            {
                plugin.Stop();
            }
        }
    }
}

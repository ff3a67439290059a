/*
 * Reports whether the current display device runs at the preferred size of the first DDC display,
 * and offers a command that switches to that size. The preferred size is read from the first
 * detailed timing descriptor of the EDID held in the shared DDCMgr's DdcInfos. Start and
 * SetPrefResolution both end in Refresh, which compares the mode from EnumDisplaySettings with
 * that size and stores the answer in the IsPrefResolution flag. The flag can only be true once
 * DdcInfos holds a display with an EDID. Exceptions and failed native calls are written to pdiLog
 * rather than passed to the caller.
 */
using System;
using System.Runtime.InteropServices;

using DTuneInterface;
using DTuneInterface.Plugin;

namespace DDCPlugIn
{
    /// <summary>
    /// The preferred-resolution plug-in: whether the screen runs at the preferred mode of the first
    /// display, the first detailed timing of its EDID, and a command that switches to it.
    /// </summary>
    public class SCP : IPlugin
    {
        /// <summary>
        /// Mode number that makes EnumDisplaySettings return the mode now in force rather than an
        /// entry from the adapter's list.
        /// </summary>
        private const int ENUM_CURRENT_SETTINGS = -1;
        /// <summary>
        /// Bits of dmFields that tell ChangeDisplaySettings which members of the struct to apply.
        /// </summary>
        private const int DM_PELSWIDTH = 0x00080000;
        private const int DM_PELSHEIGHT = 0x00100000;

        /// <summary>
        /// The display form of the Windows DEVMODE; field order and types set the native layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;
            public int dmPositionX;
            public int dmPositionY;
            public int dmDisplayOrientation;
            public int dmDisplayFixedOutput;
            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;
            public int dmDisplayFlags;
            public int dmDisplayFrequency;
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;
            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// The Ansi entry point matches the Ansi marshalling of the struct's fixed strings.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string deviceName, int modeNum, ref DEVMODE devMode);

        /// <summary>
        /// With flags 0 the mode is applied for the current session only; a result of 0 is
        /// DISP_CHANGE_SUCCESSFUL.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern int ChangeDisplaySettings(ref DEVMODE devMode, int flags);

        private readonly DDCMgr m_Ddc;
        /// <summary>
        /// Created once and handed out by GetData, so whoever listens to its change event sees
        /// every later Refresh.
        /// </summary>
        private readonly pdiBoolBase m_IsPrefResolution = new pdiBoolBase();
        private readonly pdiCommand m_SetPrefResolution;

        public SCP(DDCMgr ddc)
        {
            m_Ddc = ddc;
            m_SetPrefResolution = new pdiCommand(SetPrefResolution);
        }

        public string Name
        {
            get
            {
                // The registry key is the enum's name, "SCP".
                return PluginNames.SCP.ToString();
            }
        }

        public IPdiData GetData(string name)
        {
            return (name == "IsPrefResolution") ? m_IsPrefResolution : null;
        }

        public IPdiCommand GetCommand(string name)
        {
            return (name == "SetPrefResolution") ? m_SetPrefResolution : null;
        }

        public void Start()
        {
            // The flag is read here once; after this only SetPrefResolution refreshes it.
            Refresh();
        }

        public void Stop()
        {
        }

        /// <summary>
        /// Switches the screen to the preferred mode when it differs, then refreshes
        /// IsPrefResolution.
        /// </summary>
        private object SetPrefResolution(object param)
        {
            try
            {
                int width;
                int height;
                DEVMODE mode = CurrentMode();
                // Nothing is switched when the EDID gives no preferred size or the screen already
                // has it.
                if (PreferredMode(out width, out height) && (mode.dmPelsWidth != width || mode.dmPelsHeight != height))
                {
                    // Only width and height are flagged, so the other members read from the
                    // current mode are not applied.
                    mode.dmFields = DM_PELSWIDTH | DM_PELSHEIGHT;
                    mode.dmPelsWidth = width;
                    mode.dmPelsHeight = height;
                    // A nonzero DISP_CHANGE code is only logged; the screen keeps its mode, and
                    // the Refresh that follows reports that.
                    int result = ChangeDisplaySettings(ref mode, 0);
                    if (result != 0)
                    {
                        pdiLog.Info("ChangeDisplaySettings {0}x{1}: {2}", width, height, result);
                    }
                }
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
            // Runs after a failure as well, so the flag matches the mode now in force.
            Refresh();
            return null;
        }

        private void Refresh()
        {
            try
            {
                int width;
                int height;
                DEVMODE mode = CurrentMode();
                // False whenever no preferred size is known, whatever size the screen has.
                m_IsPrefResolution.Value = PreferredMode(out width, out height) && mode.dmPelsWidth == width && mode.dmPelsHeight == height;
            }
            catch (Exception ex)
            {
                pdiLog.Add(ex);
            }
        }

        private static DEVMODE CurrentMode()
        {
            DEVMODE mode = new DEVMODE();
            // The native call reads dmSize to learn which DEVMODE layout it was given, so it must
            // be set before the call.
            mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            // On failure the struct is still returned zeroed apart from dmSize, so callers compare
            // against width and height 0.
            if (!EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref mode))
            {
                pdiLog.Add("EnumDisplaySettings: no current mode");
            }
            return mode;
        }

        /// <summary>
        /// The active size of the first detailed timing descriptor of the first display's EDID.
        /// </summary>
        private bool PreferredMode(out int width, out int height)
        {
            // Only the first detected display counts; with no display or no EDID there is no
            // preferred size.
            byte[] edid = (m_Ddc.DdcInfos.Count > 0) ? m_Ddc.DdcInfos[0].Edid : null;
            // Bytes 54 and 55 are the pixel clock of the first 18-byte descriptor. A zero clock
            // marks a display descriptor rather than a timing, so no size is read. A length of 72
            // covers that descriptor through byte 71.
            bool found = edid != null && edid.Length >= 72 && (edid[54] | edid[55]) != 0;
            // The width has 12 bits: the low 8 come from byte 56 and the high 4 from the upper
            // nibble of byte 58. For example, 0x80 and 0x70 give 0x80 | 0x700 = 1920.
            width = found ? edid[56] | ((edid[58] & 0xF0) << 4) : 0;
            // The height is built the same way from byte 59 and the upper nibble of byte 61; 0x38
            // and 0x40 give 0x38 | 0x400 = 1080.
            height = found ? edid[59] | ((edid[61] & 0xF0) << 4) : 0;
            return found;
        }
    }
}

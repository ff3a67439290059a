using System;

namespace DTuneInterface
{
    public enum PluginNames
    {
        DDC,
        SCP
    }

    /// <summary>
    /// White points by their MCCS colour-preset code of VCP 0x14.
    /// </summary>
    public enum ColorTemp
    {
        RGB = 1,
        K_6500 = 5,
        K_9300 = 8
    }

    /// <summary>
    /// Display modes by their MCCS display-application code of VCP 0xDC.
    /// </summary>
    public enum DisplayMode
    {
        Desktop = 0,
        Productivity = 1,
        Mixed = 2,
        Movie = 3,
        UserDefined = 4,
        Games = 5,
        Sports = 6,
        Professional = 7
    }

    public static class PdiExtension
    {
        /// <summary>
        /// Labels of the VCP 0x14 codes 1 to 13; other codes show the plain number.
        /// </summary>
        private static readonly string[] s_ColorTempLabels =
        {
            null, "RGB", "Native", "4000K", "5000K", "6500K", "7500K", "8200K", "9300K",
            "10000K", "11500K", "User 1", "User 2", "User 3"
        };

        public static string ColorTempToString(this int value)
        {
            if (value > 0 && value < s_ColorTempLabels.Length)
            {
                return s_ColorTempLabels[value];
            }
            return value.ToString();
        }

        /// <summary>
        /// An unknown code gives Desktop.
        /// </summary>
        public static DisplayMode FromVesaCode(int code)
        {
            if (Enum.IsDefined(typeof(DisplayMode), code))
            {
                return (DisplayMode)code;
            }
            return DisplayMode.Desktop;
        }
    }
}

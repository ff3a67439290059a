using System;
using System.Collections.Generic;

using DTuneInterface;
using DTuneInterface.Plugin;

namespace DDCPlugIn
{
    /// <summary>
    /// The plug-in of the settings and mode screens: the DDC plug-in's white point (VCP 0x14) and
    /// display mode (VCP 0xDC) controls, and whether the first display offers a white point.
    /// </summary>
    public class DisplayModeManager : IPlugin
    {
        private readonly DDCMgr m_Ddc;
        private readonly pdiCommand m_CheckWhitePointSupported;

        public DisplayModeManager(DDCMgr ddc)
        {
            m_Ddc = ddc;
            m_CheckWhitePointSupported = new pdiCommand(CheckWhitePointSupported);
        }

        public string Name
        {
            get
            {
                return "DisplayModeManager";
            }
        }

        public IPdiData GetData(string name)
        {
            switch (name)
            {
                case "colortemp":
                    return m_Ddc.GetData("14");
                case "mode":
                    return m_Ddc.GetData("DC");
            }
            return null;
        }

        public IPdiCommand GetCommand(string name)
        {
            return (name == "CheckWhitePointSupported") ? m_CheckWhitePointSupported : null;
        }

        /// <summary>
        /// The controls are the DDC plug-in's, which reads them when it starts.
        /// </summary>
        public void Start()
        {
        }

        public void Stop()
        {
        }

        /// <summary>
        /// True when the first display's 0x14 control lists the ColorTemp given.
        /// </summary>
        private object CheckWhitePointSupported(object colorTemp)
        {
            VCPWraper wraper = m_Ddc.GetData("14") as VCPWraper;
            return wraper != null && ((ICollection<string>)wraper.Values).Contains(Convert.ToInt32(colorTemp).ColorTempToString());
        }
    }
}

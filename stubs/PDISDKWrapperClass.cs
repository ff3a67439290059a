// STAND-IN for the vendor's COM display SDK (SDKCOMServerLib), which reaches the monitors over
// DDC/CI through the graphics driver. It can't be had here and there is no COM: this class
// simulates the monitors described in monitors.txt (or the file that PDISDK_MONITORS names),
// read again at each initialize, with only the members that DDCPlugIn's SdkWrapper calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace SDKCOMServerLib
{
    public interface IPDISDKWrapper
    {
        void initialize_WrapI2C2(ref object driverPath, ref object manId);
        void clean_WrapI2C();
        void WrLogEnableWrap(ref object level);
        void WrSynLock();
        void WrSynUnLock();
        void WrSelectDriver(ref object driverList);
        void WrEnum();
        void WrReEnum();
        void WrGetAttachedMonitorsIndices(ref object indices);
        void WrEDID(object dispId, ref object data, ref object size);
        void WrEDIDGetInfo(object dispId, object item, ref object data, ref object size);
        void WrCapsGetSize(object dispId, ref object size);
        void WrCapsGetString(object dispId, ref object caps, ref object size);
        void WrCapsIsCapSupported(object dispId, object code, ref object supported);
        void WrCapsSetString(object dispId, ref object caps);
        void WrCreatePowerConsumptionRegistryTable();
        void WrSetPowerConsumptionDisplays(object numDisplays, ref object displayList);
        void WrGetPowerConsumptionDisplays(ref object displays);
        void WrGetPowerConsumptionTablePointer(ref object registryKey, ref object totalNumEntries, ref object pointerLocation);
        void WrSetPowerConsumptionTablePointer(ref object registryKey, ref object totalNumEntries, ref object pointerLocation);
        void WrSetPowerConsumptionTableData(ref object registryKey, ref object data);
        void WrGetPowerConsumptionTableData(ref object registryKey, ref object data);
        void WrDDCSendVCPCommandRtn(object dispId, object command, object value, ref object frame, ref object frameSize);
        void WrDDCGetRangeRtn(object dispId, object command, ref object min, ref object max, ref object current, int sequence,
            ref object request, ref object requestSize, ref object reply, ref object replySize);
    }

    public interface IGPUColor
    {
        void WrGetDisplayGamutCaps(object dispId, ref object buffer, ref object size);
        void WrGetDisplayGamut(object dispId, ref object buffer, ref object size);
        void WrSetDisplayGamut(object dispId, ref object buffer, ref object size);
        void WrGetDisplayReGammaCoefficients(object dispId, ref object buffer, ref object size);
        void WrSetDisplayReGammaCoefficients(object dispId, ref object buffer, ref object size);
        void WrGetDisplayReGamma(object dispId, ref object buffer, ref object size);
        void WrSetDisplayReGamma(object dispId, ref object buffer, ref object size);
        void WrGetEyefinityConfig(object dispId, ref object buffer, ref object size);
    }

    public class PDISDKWrapperClass : IPDISDKWrapper, IGPUColor
    {
        private class Monitor
        {
            public byte[] Edid = new byte[0];
            public string Caps = "";
            public Dictionary<int, int[]> Vcp = new Dictionary<int, int[]>();
            public Dictionary<string, byte[]> Buffers = new Dictionary<string, byte[]>();
        }

        private readonly object m_Lock = new object();
        private List<Monitor> m_Monitors = new List<Monitor>();
        private string m_MachineDriver;
        private bool m_DriverSelected;
        private uint m_Attached;
        private object m_LogLevel;
        private int m_PowerDisplays;
        private readonly Dictionary<string, uint[]> m_PowerPointers = new Dictionary<string, uint[]>();
        private readonly Dictionary<string, byte[]> m_PowerData = new Dictionary<string, byte[]>();

        /// <summary>
        /// In this stub both arguments are ignored. The monitor list is rebuilt from the text file
        /// on every call, so values set earlier through the setters are lost. No driver counts as
        /// selected until WrSelectDriver runs again.
        /// </summary>
        public void initialize_WrapI2C2(ref object driverPath, ref object manId)
        {
            string file = Environment.GetEnvironmentVariable("PDISDK_MONITORS");
            if (string.IsNullOrEmpty(file))
            {
                file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "monitors.txt");
            }
            m_Monitors = new List<Monitor>();
            m_DriverSelected = false;
            m_Attached = 0;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                int space = line.IndexOf(' ');
                string key = space < 0 ? line : line.Substring(0, space);
                string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
                string[] words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Monitor m = m_Monitors.LastOrDefault();
                switch (key)
                {
                    case "driver":
                        m_MachineDriver = rest;
                        break;
                    case "monitor":
                        m_Monitors.Add(new Monitor());
                        break;
                    case "edid":
                        m.Edid = Enumerable.Range(0, rest.Length / 2).Select(i => Convert.ToByte(rest.Substring(i * 2, 2), 16)).ToArray();
                        break;
                    case "caps":
                        m.Caps = rest;
                        break;
                    case "vcp":
                        m.Vcp[Convert.ToInt32(words[0], 16)] = new[] { int.Parse(words[1]), int.Parse(words[2]) };
                        break;
                    case "eyefinity":
                        m.Buffers["eyefinity"] = words.SelectMany(w => BitConverter.GetBytes(int.Parse(w))).ToArray();
                        break;
                }
            }
        }

        public void clean_WrapI2C()
        {
            m_Monitors = new List<Monitor>();
            m_Attached = 0;
        }

        public void WrLogEnableWrap(ref object level)
        {
            m_LogLevel = level;
        }

        public void WrSynLock()
        {
            System.Threading.Monitor.Enter(m_Lock);
        }

        public void WrSynUnLock()
        {
            System.Threading.Monitor.Exit(m_Lock);
        }

        /// <summary>
        /// The list names drivers apart by commas; it throws when none is the machine's.
        /// </summary>
        public void WrSelectDriver(ref object driverList)
        {
            string[] names = ((string)driverList).Split(',').Select(n => n.Trim()).ToArray();
            m_DriverSelected = names.Contains(m_MachineDriver, StringComparer.OrdinalIgnoreCase);
            if (!m_DriverSelected)
            {
                throw new COMException("None of the drivers is installed: " + driverList);
            }
        }

        public void WrEnum()
        {
            // In this stub every monitor in the file is attached once a driver is selected,
            // monitor n as bit n, and nothing is probed; three monitors give mask 7.
            m_Attached = m_DriverSelected ? (uint)((1L << m_Monitors.Count) - 1) : 0;
        }

        public void WrReEnum()
        {
            WrEnum();
        }

        public void WrGetAttachedMonitorsIndices(ref object indices)
        {
            indices = m_Attached;
        }

        private Monitor Display(object dispId)
        {
            int id = (int)dispId;
            if ((m_Attached & (1u << id)) == 0)
            {
                throw new ArgumentException("No display " + id);
            }
            return m_Monitors[id];
        }

        public void WrEDID(object dispId, ref object data, ref object size)
        {
            data = Display(dispId).Edid.ToArray();
            size = Display(dispId).Edid.Length;
        }

        /// <summary>
        /// Decodes one item of the EDID: 100 manufacturer id, 104 display name, 117 description,
        /// 118 PNP id, 119 serial number; text as the descriptor holds it, ended by a line feed.
        /// </summary>
        public void WrEDIDGetInfo(object dispId, object item, ref object data, ref object size)
        {
            byte[] edid = Display(dispId).Edid;
            int id = (edid[8] << 8) | edid[9];
            string manufacturer = new string(new[] { (char)('@' + ((id >> 10) & 31)), (char)('@' + ((id >> 5) & 31)), (char)('@' + (id & 31)) });
            byte[] text;
            switch ((int)item)
            {
                case 100:
                    text = Encoding.ASCII.GetBytes(manufacturer);
                    break;
                case 104:
                    text = Descriptor(edid, 0xFC);
                    break;
                case 117:
                    text = Descriptor(edid, 0xFE);
                    break;
                case 118:
                    text = Encoding.ASCII.GetBytes(string.Format("{0}{1:X4}", manufacturer, edid[10] | (edid[11] << 8)));
                    break;
                case 119:
                    text = Descriptor(edid, 0xFF) ?? Encoding.ASCII.GetBytes(BitConverter.ToUInt32(edid, 12).ToString());
                    break;
                default:
                    throw new ArgumentException("Unknown EDID item " + item);
            }
            text = text ?? new byte[0];
            data = text;
            size = (uint)text.Length;
        }

        private static byte[] Descriptor(byte[] edid, byte tag)
        {
            for (int at = 54; at < 126; at += 18)
            {
                if (edid[at] == 0 && edid[at + 1] == 0 && edid[at + 3] == tag)
                {
                    return edid.Skip(at + 5).Take(13).ToArray();
                }
            }
            return null;
        }

        public void WrCapsGetSize(object dispId, ref object size)
        {
            size = Display(dispId).Caps.Length;
        }

        public void WrCapsGetString(object dispId, ref object caps, ref object size)
        {
            caps = Display(dispId).Caps;
            size = Display(dispId).Caps.Length;
        }

        /// <summary>
        /// A code is supported when it stands in the vcp(...) list, outside the value lists.
        /// </summary>
        public void WrCapsIsCapSupported(object dispId, object code, ref object supported)
        {
            string caps = Display(dispId).Caps.ToUpperInvariant();
            int at = caps.IndexOf("VCP(");
            uint found = 0;
            for (int i = at + 4, depth = 0; at >= 0 && i < caps.Length && depth >= 0; i++)
            {
                char c = caps[i];
                if (c == '(' || c == ')')
                {
                    depth += (c == '(') ? 1 : -1;
                }
                else if (depth == 0 && Uri.IsHexDigit(c) && i + 1 < caps.Length
                    && Convert.ToInt32(caps.Substring(i++, 2), 16) == (int)code)
                {
                    found = 1;
                }
            }
            supported = found;
        }

        public void WrCapsSetString(object dispId, ref object caps)
        {
            Display(dispId).Caps = (string)caps;
        }

        public void WrCreatePowerConsumptionRegistryTable()
        {
            m_PowerPointers.Clear();
            m_PowerData.Clear();
        }

        /// <summary>
        /// The displays are kept as one bit a display.
        /// </summary>
        public void WrSetPowerConsumptionDisplays(object numDisplays, ref object displayList)
        {
            m_PowerDisplays = ((int[])displayList).Take((int)numDisplays).Aggregate(0, (mask, id) => mask | (1 << id));
        }

        public void WrGetPowerConsumptionDisplays(ref object displays)
        {
            displays = m_PowerDisplays;
        }

        public void WrGetPowerConsumptionTablePointer(ref object registryKey, ref object totalNumEntries, ref object pointerLocation)
        {
            uint[] pointer;
            m_PowerPointers.TryGetValue((string)registryKey, out pointer);
            totalNumEntries = pointer == null ? 0u : pointer[0];
            pointerLocation = pointer == null ? 0u : pointer[1];
        }

        public void WrSetPowerConsumptionTablePointer(ref object registryKey, ref object totalNumEntries, ref object pointerLocation)
        {
            m_PowerPointers[(string)registryKey] = new[] { (uint)totalNumEntries, (uint)pointerLocation };
        }

        public void WrSetPowerConsumptionTableData(ref object registryKey, ref object data)
        {
            m_PowerData[(string)registryKey] = ((byte[])data).ToArray();
        }

        public void WrGetPowerConsumptionTableData(ref object registryKey, ref object data)
        {
            byte[] stored;
            m_PowerData.TryGetValue((string)registryKey, out stored);
            data = stored == null ? new byte[0] : stored.ToArray();
        }

        /// <summary>
        /// Takes a DDC/CI Set VCP Feature frame: the code at index 4, the value big-endian after
        /// it. A monitor ignores a code it does not have.
        /// </summary>
        public void WrDDCSendVCPCommandRtn(object dispId, object command, object value, ref object frame, ref object frameSize)
        {
            byte[] f = (byte[])frame;
            int[] vcp;
            if (Display(dispId).Vcp.TryGetValue(f[4], out vcp))
            {
                vcp[0] = (f[5] << 8) | f[6];
            }
        }

        /// <summary>
        /// Answers a Get VCP Feature request with the reply frame: source, length, opcode, result
        /// (1 for a code the monitor does not have), code, type, maximum and current big-endian,
        /// and the checksum.
        /// </summary>
        public void WrDDCGetRangeRtn(object dispId, object command, ref object min, ref object max, ref object current, int sequence,
            ref object request, ref object requestSize, ref object reply, ref object replySize)
        {
            byte code = ((byte[])request)[4];
            int[] vcp;
            bool known = Display(dispId).Vcp.TryGetValue(code, out vcp);
            vcp = vcp ?? new int[2];
            byte[] r = { 0x6E, 0x88, 0x02, (byte)(known ? 0 : 1), code, 0x00,
                (byte)(vcp[1] >> 8), (byte)vcp[1], (byte)(vcp[0] >> 8), (byte)vcp[0], 0x50 };
            for (int i = 0; i < r.Length - 1; i++)
            {
                r[r.Length - 1] ^= r[i];
            }
            // In this stub min is always 0, whatever the file holds.
            min = 0;
            max = vcp[1];
            current = vcp[0];
            reply = r;
            replySize = r.Length;
        }

        private void GetBuffer(object dispId, string name, ref object buffer, ref object size)
        {
            byte[] copy = new byte[(int)size];
            byte[] stored;
            if (Display(dispId).Buffers.TryGetValue(name, out stored))
            {
                Array.Copy(stored, copy, Math.Min(copy.Length, stored.Length));
            }
            buffer = copy;
        }

        private void SetBuffer(object dispId, string name, ref object buffer)
        {
            Display(dispId).Buffers[name] = ((byte[])buffer).ToArray();
        }

        public void WrGetDisplayGamutCaps(object dispId, ref object buffer, ref object size)
        {
            GetBuffer(dispId, "gamutcaps", ref buffer, ref size);
        }

        public void WrGetDisplayGamut(object dispId, ref object buffer, ref object size)
        {
            GetBuffer(dispId, "gamut", ref buffer, ref size);
        }

        public void WrSetDisplayGamut(object dispId, ref object buffer, ref object size)
        {
            SetBuffer(dispId, "gamut", ref buffer);
        }

        public void WrGetDisplayReGammaCoefficients(object dispId, ref object buffer, ref object size)
        {
            GetBuffer(dispId, "regammacoefficients", ref buffer, ref size);
        }

        public void WrSetDisplayReGammaCoefficients(object dispId, ref object buffer, ref object size)
        {
            SetBuffer(dispId, "regammacoefficients", ref buffer);
        }

        public void WrGetDisplayReGamma(object dispId, ref object buffer, ref object size)
        {
            GetBuffer(dispId, "regamma", ref buffer, ref size);
        }

        public void WrSetDisplayReGamma(object dispId, ref object buffer, ref object size)
        {
            SetBuffer(dispId, "regamma", ref buffer);
        }

        public void WrGetEyefinityConfig(object dispId, ref object buffer, ref object size)
        {
            GetBuffer(dispId, "eyefinity", ref buffer, ref size);
        }
    }
}

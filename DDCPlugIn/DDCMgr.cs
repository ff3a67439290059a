/*
 * Wraps a COM display SDK in static calls and uses them to find attached displays, read each
 * display's EDID text and capability string, and turn the capability code list into bindable VCP
 * items. SdkWrapper holds the one COM object that every call goes through. DDCMgr.Start locks the
 * SDK, initialises it, selects drivers, enumerates, and reads each display whose bit is set in the
 * attached mask. It then unlocks and hands the results to InitDdcData, which attaches the first
 * display's VCPs to one VCPWraper per code; GetData returns these by hexadecimal name. Range reads
 * can also run on the thread pool, with callbacks held per display and code until UpdateVCP or a
 * failed read completes them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;


using DTuneInterface;
using DTuneInterface.Plugin;
using SDKCOMServerLib;

namespace DDCPlugIn
{
    /// <summary>
    /// Static access to one shared COM SDK instance. Every call catches and logs errors and returns
    /// defaults, except WrSelectDriver, which throws.
    /// </summary>
    class SdkWrapper
    {
        /// <summary>
        /// Used by every call except the gamut, re-gamma and Eyefinity ones, which go through sdk2.
        /// </summary>
        static IPDISDKWrapper sdk = null;
        /// <summary>
        /// Used only by the gamut, re-gamma and Eyefinity calls.
        /// </summary>
        static IGPUColor sdk2 = null;

        /// <summary>
        /// If creating the COM object fails, both fields stay null. Every later call then throws a
        /// null reference, which the per-call handlers log.
        /// </summary>
        static SdkWrapper()
        {
            try
            {
                // Because a static constructor runs before the first use of any SdkWrapper member,
                // the COM object is created at most once per application domain.
                sdk = new PDISDKWrapperClass();
                // The second interface is a cast of the same COM object, not a separate instance.
                sdk2 = ((IGPUColor)sdk);
            }
            catch (Exception ex)
            {
                // Only the message is logged and nothing is rethrown, so the type still loads and
                // each later call fails on its own.
                ReportError("Mccs Constructor", ex);
            }
        }

        /// <summary>
        /// These are the SDK item ids passed as the item argument of WrEDIDGetInfo;
        /// DDCMgr.EdidItems maps EDID_INFO onto them.
        /// </summary>
        public enum EDID_ITEM
        {
            MANUFACTURER_ID = 100,
            DISPLAY_NAME = 104,
            DISPLAY_DESCRIPTION = 117,
            PNP_ID = 118,
            SERIAL_NUMBER = 119
        }
        /// <summary>
        /// After this, sdk is null but sdk2 still holds the released object, so any gamut call made
        /// later fails.
        /// </summary>
        public static void Release()
        {
            pdiLog.Info("mccs: Releasing COM server");
            try
            {
                // The cleanup runs before the reference is dropped. Each step has its own handler,
                // so a failed cleanup still lets the release go ahead.
                sdk.clean_WrapI2C();
            }
            catch (Exception ex)
            {
                ReportError("Clean", ex);
            }
            try
            {
                // FinalReleaseComObject drops every runtime wrapper reference at once. This also
                // affects sdk2, since it is a cast of the same object.
                Marshal.FinalReleaseComObject(sdk);
            }
            catch (Exception ex)
            {
                ReportError("Release COM reference", ex);
            }
            sdk = null;
        }

        /// <summary>
        /// Only the caller's tag and the exception message are written, not the stack trace or
        /// inner exceptions. For example, a null sdk in WrEnum logs "[WrEnum] Error:" followed by
        /// the runtime's null-reference message.
        /// </summary>
        public static void ReportError(string sFuncName, Exception e)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("[{0}] Error: {1}", sFuncName, e.Message);
            pdiLog.Add(sb.ToString());
        }

        /// <summary>
        /// The strings are boxed for the COM ref parameters; any values written back are discarded.
        /// </summary>
        public static void Initialize(ref string sDriverPath, ref string sManId)
        {
            object obj1 = sDriverPath;
            object obj2 = sManId;
            try
            {
                sdk.initialize_WrapI2C2(ref obj1, ref obj2);
            }
            catch (Exception ex)
            {
                ReportError("Initialize", ex);
            }
        }

        public static void WrLogEnableWrap(ref int level)
        {
            // If the call throws, or the value comes back as a type other than int, the cast fails
            // inside the try and level keeps the caller's value.
            object obj1 = level;
            try
            {

                sdk.WrLogEnableWrap(ref obj1);
                // The level may be changed by the server and is copied back.
                level = (int)obj1;
            }
            catch (Exception ex)
            {
                ReportError("WrLogEnableWrap", ex);
            }
        }

        /// <summary>
        /// Returns 1 when the lock call raised no error and 0 when it threw; LockDDC ignores this
        /// result.
        /// </summary>
        public static int WrSynLock()
        {
            int lRet = 0;
            try
            {
                sdk.WrSynLock();
                lRet = 1;
            }
            catch (Exception ex)
            {
                ReportError("WrSynLock", ex);
            }
            return lRet;
        }

        public static void WrSynUnLock()
        {
            try
            {
                sdk.WrSynUnLock();
            }
            catch (Exception ex)
            {
                ReportError("WrSynUnLock", ex);
            }
        }

        public static void WrEnum()
        {
            try
            {
                sdk.WrEnum();
            }
            catch (Exception ex)
            {
                ReportError("WrEnum", ex);
            }
        }
        public static void WrSelectDriver(string sDriverName)
        {
            object obj1 = sDriverName;
            try
            {
                // The driver string is passed through unchanged; Start calls this with DriverList.
                sdk.WrSelectDriver(ref obj1);
            }
            catch (Exception ex)
            {
                // This is the only wrapper that throws; it is wrapped so callers can tell when no
                // driver could be selected.
                throw new NoSupportedDriversFoundException(ex);
            }
        }

        public static void WrReEnum()
        {
            try
            {
                sdk.WrReEnum();
            }
            catch (Exception ex)
            {
                ReportError("WrReEnum", ex);
            }
        }

        /// <summary>
        /// Sends the same drivers as DriverList plus one extra entry through the SDK's driver
        /// selection. Unlike WrSelectDriver, it logs a failure instead of throwing.
        /// </summary>
        public static void WrForceEnum()
        {
            try
            {
                // The driver list is passed as a single string in the form the SDK takes.
                string sDriverName = @"pdi_nv2.dll, pdi_ati3.dll, pdi_intel.dll, vista.dll, null.dll, Clear_Cache";
                object obj1 = sDriverName;
                sdk.WrSelectDriver(ref obj1);
            }
            catch (Exception ex)
            {
                ReportError("WrForceEnum", ex);
            }
        }

        /// <summary>
        /// Start treats the value returned as a bit mask, with bit n set for display n. On failure
        /// the caller's value is kept, and Start passes 0, so no display is read.
        /// </summary>
        public static void WrGetAttachedMonitorsIndices(ref uint arrayIndex)
        {
            object obj1 = arrayIndex;
            try
            {
                sdk.WrGetAttachedMonitorsIndices(ref obj1);
                arrayIndex = (uint)obj1;
            }
            catch (Exception ex)
            {
                ReportError("WrGetAttachedMonitorsIndices", ex);
            }
        }

        /// <summary>
        /// buff stays null and false is returned unless the SDK hands back a byte array.
        /// </summary>
        public static bool WrEDID(int DisplayId, out Byte[] buff)
        {
            bool bRet = false;
            buff = null;
            try
            {
                // size is sent as a capacity hint; the value returned is read but not used, so the
                // whole array is returned.
                int size = 1024;
                object obj1 = DisplayId;
                object obj2 = null;
                object obj3 = size;


                sdk.WrEDID(obj1, ref obj2, ref obj3);
                // Unboxing throws if the size comes back as a type other than int. The error is
                // caught and logged, and buff stays null.
                size = (int)obj3;
                // A null result throws here and is logged, and false is returned.
                if (obj2.GetType() == typeof(byte[]))
                {
                    buff = (byte[])obj2;
                    bRet = true;
                }
            }
            catch (Exception ex)
            {
                ReportError("WrEDID", ex);
            }

            return bRet;
        }

        public static bool WrEDIDGetInfo(int DisplayId, int item, out String buff)
        {
            bool bRet = false;
            buff = null;
            try
            {
                // The size is sent as UInt32 and unboxed as UInt32 on return, so a reply boxed as
                // int throws and the call returns false.
                UInt32 size = 2048;
                object obj1 = DisplayId;
                object obj2 = item;
                object obj3 = null;
                object obj4 = size;


                sdk.WrEDIDGetInfo(obj1, obj2, ref obj3, ref obj4);
                size = (UInt32)obj4;
                // String results are returned as they are. Byte results are cut at the first NUL
                // or line feed, so only the first line is kept.
                if (obj3.GetType() == typeof(string))
                {
                    buff = (string)obj3;
                    bRet = true;
                }
                else if (obj3.GetType() == typeof(byte[]))
                {
                    // The buffer is sized by the size that was returned. If the returned byte
                    // array is longer than that, the write goes out of range and the error is
                    // logged.
                    char[] data = new char[size];
                    int i = 0;
                    // For example, bytes 0x41 0x42 0x0A 0x43 give "AB": the loop stops at the line
                    // feed with i equal to 2.
                    foreach (var ch in (byte[])obj3)
                    {
                        if (ch == 0)
                        {
                            break;
                        }
                        if (ch == 0x0A)
                        {
                            break;
                        }
                        // Each byte becomes the char with the same code, so bytes 0x80 to 0xFF
                        // become Latin-1 characters rather than being decoded as UTF-8.
                        data[i++] = (char)ch;
                    }

                    buff = new string(data, 0, i);
                    bRet = true;
                }
            }

            catch (Exception ex)
            {
                ReportError("WrEDIDGetInfo", ex);
            }

            return bRet;
        }

        /// <summary>
        /// Returns the SDK's size, or 0 when the call fails, which is also the initial value sent
        /// in.
        /// </summary>
        public static int WrCapsGetSize(int DisplayId)
        {
            int lRet = 0;
            try
            {
                object obj1 = DisplayId;
                object obj2 = lRet;
                sdk.WrCapsGetSize(obj1, ref obj2);
                lRet = (int)obj2;

            }
            catch (Exception ex)
            {
                ReportError("WrCapsGetSize", ex);
            }
            return lRet;
        }

        public static bool WrCapsGetString(int DisplayId, out string CapString)
        {
            bool bRet = false;
            CapString = null;
            try
            {
                int bufferSize = 4096;
                object obj1 = DisplayId;
                object obj2 = null;
                object obj3 = bufferSize;
                sdk.WrCapsGetString(obj1, ref obj2, ref obj3);
                bufferSize = (int)obj3;

                // A null reply throws at GetType and is logged, and CapString stays null;
                // ParseVcpList then treats null as an empty string.
                if (obj2.GetType() == typeof(string))
                {
                    CapString = (string)obj2;
                    bRet = true;
                }
                else if (obj2.GetType() == typeof(byte[]))
                {
                    // This has the same sizing rule as WrEDIDGetInfo, but only a NUL ends the
                    // text, so line breaks are kept.
                    char[] data = new char[bufferSize];
                    int i = 0;
                    // For example, the bytes of "(vcp(10))" followed by a 0 and further bytes give
                    // the nine-character "(vcp(10))"; everything after the first NUL is dropped.
                    foreach (var ch in (byte[])obj2)
                    {
                        if (ch == 0)
                        {
                            break;
                        }
                        data[i++] = (char)ch;
                    }
                    CapString = new string(data, 0, i);
                    bRet = true;
                }
            }

            catch (Exception ex)
            {
                ReportError("WrCapsGetString", ex);
            }

            return bRet;
        }

        /// <summary>
        /// Nothing is returned, so a failure shows up only in the log.
        /// </summary>
        public static void WrCreatePowerConsumptionRegistryTable()
        {
            try
            {
                sdk.WrCreatePowerConsumptionRegistryTable();
            }
            catch (Exception ex)
            {
                ReportError("WrCreatePowerConsumptionRegistryTable", ex);
            }
        }

        /// <summary>
        /// displayList is boxed for the ref parameter, but nothing is copied back, so the caller's
        /// array reference is never replaced.
        /// </summary>
        public static void WrSetPowerConsumptionDisplays(int numDisplays, ref int[] displayList)
        {
            object obj1 = numDisplays;
            object obj2 = displayList;
            try
            {
                sdk.WrSetPowerConsumptionDisplays(obj1, ref obj2);
            }
            catch (Exception ex)
            {
                ReportError("WrSetPowerConsumptionDisplays", ex);
            }
        }

        public static int WrGetPowerConsumptionDisplays()
        {
            int result = 0;
            object obj1 = result;
            try
            {
                sdk.WrGetPowerConsumptionDisplays(ref obj1);
            }
            catch (Exception ex)
            {
                ReportError("WrGetPowerConsumptionDisplays", ex);
            }
            // If the call fails, obj1 still holds its initial 0, so 0 is returned.
            return (int)obj1;
        }

        /// <summary>
        /// Only the count and the location are copied back; registryKey is never updated.
        /// </summary>
        public static void WrGetPowerConsumptionTablePointer(ref string registryKey, ref uint totalNumEntries, ref uint pointerLocation)
        {
            object obj1 = registryKey;
            object obj2 = totalNumEntries;
            object obj3 = pointerLocation;

            try
            {

                sdk.WrGetPowerConsumptionTablePointer(ref obj1, ref obj2, ref obj3);
                totalNumEntries = (uint)obj2;
                pointerLocation = (uint)obj3;
            }
            catch (Exception ex)
            {
                ReportError("WrGetPowerConsumptionTablePointer", ex);
            }
        }

        /// <summary>
        /// This always returns 0, whether or not the call succeeded.
        /// </summary>
        public static int WrSetPowerConsumptionTablePointer(ref string registryKey, uint totalNumEntries, uint pointerLocation)
        {
            int lRet = 0;
            object obj1 = registryKey;
            object obj2 = totalNumEntries;
            object obj3 = pointerLocation;
            try
            {
                sdk.WrSetPowerConsumptionTablePointer(ref obj1, ref obj2, ref obj3);
            }
            catch (Exception ex)
            {
                ReportError("WrSetPowerConsumptionTablePointer", ex);
            }
            return lRet;
        }

        /// <summary>
        /// Always returns 0; a failure is visible only in the log.
        /// </summary>
        public static int WrSetPowerConsumptionTableData(ref string registryKey, ref Byte[] data)
        {
            int lRet = 0;
            try
            {
                object obj1 = registryKey;
                object obj2 = data;
                

                sdk.WrSetPowerConsumptionTableData(ref obj1, ref obj2);

            }
            catch (Exception ex)
            {
                ReportError("WrSetPowerConsumptionTableData", ex);
            }

            return lRet;
        }

        /// <summary>
        /// data is null unless the SDK hands back a byte array. A reply of another type makes the
        /// cast throw, which is logged. The return value is always 0.
        /// </summary>
        public static int WrGetPowerConsumptionTableData(ref string registryKey, out Byte[] data)
        {
            int lRet = 0;
            data = null;
            try
            {
                object obj1 = registryKey;
                object obj2 = null;


                sdk.WrGetPowerConsumptionTableData(ref obj1, ref obj2);
                data = (byte[])obj2;

            }
            catch (Exception ex)
            {
                ReportError("WrGetPowerConsumptionTableData", ex);
            }

            return lRet;
        }

        public static int WrDDCSendVCPCommandRtn(int DisplayId, int command, Int16 vcpValue)
        {
            int bRet = 0;
            try
            {
                // The frame is built locally with the code in byte 4 and the value in bytes 5 and
                // 6, high byte first. For example, a value of 300 gives 0x01 and 0x2C.
                Byte[] buff = new byte[] { 0x6e, 0x51, 0x84, 0x03, 0x00, 0x00, 0x00 };
                // The (Byte) cast keeps only the low eight bits, so a command of 0x110 is sent as
                // 0x10. The reply check below compares against the same truncated byte.
                buff[4] = (Byte)command;
                // The shift keeps the sign, so a negative value such as -2 is sent as 0xFF then
                // 0xFE.
                buff[5] = (Byte)(vcpValue >> 8);
                buff[6] = (Byte)(vcpValue & 0xff);
                
                object obj1 = DisplayId;
                object obj2 = command;
                object obj3 = vcpValue;

                object obj4 = buff;
                // The frame length, 7, is sent as its own argument, alongside the code and value,
                // which also travel separately.
                object obj5 = buff.GetLength(0);

                sdk.WrDDCSendVCPCommandRtn(obj1, obj2, obj3, ref obj4, ref obj5);
                // The check reads the frame that the call hands back. The result is 1 when it
                // passes and 0 otherwise.
                buff = obj4 as Byte[];
                if ((buff.GetLength(0) > 4) &&
                    (buff[0] == 0x6E) &&
                    ( buff[4] == (Byte)command)
                    )
                {
                    bRet = 1;
                }
            }
            catch (Exception ex)
            {
                ReportError("WrDDCSendVCPCommandRtn", ex);
            }

            return bRet;
        }

        /// <summary>
        /// GetDdcRange turns the 1 or 0 result into a bool.
        /// </summary>
        public static int WrDDCGetRangeRtn(int DisplayId, int command, ref int min, ref int max, ref int current)
        {
            int bRet = 0;
            try
            {
                object obj1 = DisplayId;
                object obj2 = command;
                object objMin = min;
                object objMax = max;
                object objCurrent = current;

                Int32 sequence = 5;
                Byte[] request = new byte[] { 0x6e, 0x51, 0x82, 0x01, 0x00 };
                // Byte 4 of the request carries the code.
                request[4] = (Byte)command;//set command

                Int32 buffersize = 50;
               

                object data = request;
                object requestSize = request.GetLength(0);
                object respond = null;
                object obj6 = buffersize;
                sdk.WrDDCGetRangeRtn(obj1, obj2, ref objMin, ref objMax, ref objCurrent, sequence, ref data, ref requestSize, ref respond, ref obj6);

                // The three values are copied back before the reply is checked, so the caller's
                // min, max and current change even when 0 is returned. If one unboxing fails, the
                // values before it have already been written.
                min = (int)objMin;
                max = (int)objMax;
                current = (int)objCurrent;

                // The returned reply is accepted when its first byte matches and byte 4 echoes the
                // code. Otherwise the raw bytes are logged in decimal.
                Byte[] buff = (Byte[])respond;

                // A null reply makes GetLength throw, so the handler below logs the error instead
                // of the raw bytes.
                if ((buff.GetLength(0) > 4) &&
                         (buff[0] == 0x6E) &&
                         (buff[4] == (Byte)command)
                         )
                {
                    bRet = 1;
                }

                if (bRet != 1)
                {
                    StringBuilder sb = new StringBuilder();
                    
                    // For example, a reply of 1, 2 and 255 is logged as " 1 2 255".
                    for (int i = 0; i < buff.GetLength(0); i++)
                    {
                        sb.AppendFormat(" {0}", buff[i]);
                    }
                    pdiLog.Info("[Response buff] {0}\n", sb.ToString());
                }
            }
            catch (Exception ex)
            {
                ReportError("WrDDCGetRangeRtn", ex);
            }

            return bRet;
        }

        /// <summary>
        /// Any error gives false, so to the caller a failed query looks the same as an unsupported
        /// code.
        /// </summary>
        public static bool WrCapsIsCapSupported(int displayID, int command)
        {
            bool lRet = false;
            object obj1 = displayID;
            object obj2 = command;
            try
            {
                object code = null;
                sdk.WrCapsIsCapSupported(obj1, obj2, ref code);
                // The SDK's result is unboxed as UInt32; a different boxed type throws and is
                // logged, and the method reports not supported.
                lRet = (UInt32)code != 0;

            }
            catch (Exception ex)
            {
                ReportError("WrCapsIsCapSupported", ex);
            }
            return lRet;
        }

        /// <summary>
        /// Sends the text as the display's capability string; nothing is read back, and failures
        /// are only logged.
        /// </summary>
        public static void WrCapsSetString(int displayID, string sCapString)
        {
            object obj1 = displayID;
            object obj2 = sCapString;
            try
            {
                sdk.WrCapsSetString(obj1, ref obj2);

            }
            catch (Exception ex)
            {
                ReportError("WrCapsSetString", ex);
            }
        }

        /// <summary>
        /// True means only that no exception occurred. The buffer is replaced by the returned
        /// object, or by null if that object is not a byte array.
        /// </summary>
        public static bool WrGetDisplayGamutCaps(int dispid, ref Byte[] buffer)
        {
            bool bRet = false;
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                // Callers must pass a non-null buffer, which also sets the size. A null buffer
                // throws and is logged, and false is returned.
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrGetDisplayGamutCaps(obj1, ref obj2, ref obj3);
                buffer = obj2 as byte[];
                bRet = true;
            }
            catch (Exception ex)
            {
                ReportError("WrGetDisplayGamutCaps", ex);
            }
            return bRet;
        }

        /// <summary>
        /// Follows the same pattern as WrGetDisplayGamutCaps: the caller's buffer length is the
        /// capacity sent, and the reply replaces the buffer.
        /// </summary>
        public static bool WrGetDisplayGamut(int dispid, ref Byte[] buffer)
        {
            bool bRet = false;
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrGetDisplayGamut(obj1, ref obj2, ref obj3);
                buffer = obj2 as byte[];
                bRet = true;
            }
            catch (Exception ex)
            {
                ReportError("WrGetDisplayGamut", ex);
                
            }
            return bRet;
        }

        
        /// <summary>
        /// Sends the buffer and its length; no reply is read and no result is returned, so failures
        /// show only in the log.
        /// </summary>
        public static void WrSetDisplayGamut(int dispid, ref Byte[] buffer)
        {
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrSetDisplayGamut(obj1, ref obj2, ref obj3);
            }
            catch (Exception ex)
            {
                ReportError("WrSetDisplayGamut", ex);
            }
        }

        /// <summary>
        /// Returns true when no exception occurred, with the buffer swapped for the reply as in the
        /// other getters.
        /// </summary>
        public static bool WrGetDisplayReGammaCoefficients(int dispid, ref Byte[] buffer)
        {
            bool bRet = false;
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrGetDisplayReGammaCoefficients(obj1, ref obj2, ref obj3);
                buffer = obj2 as byte[];
                bRet = true;

            }
            catch (Exception ex)
            {
                ReportError("WrGetDisplayReGammaCoefficients", ex);
            }
            return bRet;
        }

        /// <summary>
        /// Sends the buffer and its length; nothing is read back, and failures are only logged.
        /// </summary>
        public static void WrSetDisplayReGammaCoefficients(int dispid, ref Byte[] buffer)
        {
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrSetDisplayReGammaCoefficients(obj1, ref obj2, ref obj3);
            }
            catch (Exception ex)
            {
                ReportError("WrSetDisplayReGammaCoefficients", ex);
            }
        }

        /// <summary>
        /// Has the same call shape as the coefficient setter: the array length is sent as the size,
        /// and no result is returned.
        /// </summary>
        public static void WrSetDisplayReGamma(int dispid, ref Byte[] buffer)
        {
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrSetDisplayReGamma(obj1, ref obj2, ref obj3);
            }
            catch (Exception ex)
            {
                ReportError("WrSetDisplayReGamma", ex);
            }
        }

        
        /// <summary>
        /// Unlike WrGetDisplayGamut, this gives no success flag. On failure the buffer keeps the
        /// caller's array, so callers cannot tell a failure from an unchanged reply.
        /// </summary>
        public static void WrGetDisplayReGamma(int dispid, ref Byte[] buffer)
        {
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrGetDisplayReGamma(obj1, ref obj2, ref obj3);
                buffer = obj2 as byte[];
            }
            catch (Exception ex)
            {
                ReportError("WrGetDisplayReGamma", ex);
            }
        }

        /// <summary>
        /// Has the same shape as WrGetDisplayReGamma: the buffer is replaced by the reply, or left
        /// as passed when the call throws.
        /// </summary>
        public static void WrGetEyefinityConfig(int dispid, ref Byte[] buffer)
        {
            try
            {
                object obj1 = dispid;
                object obj2 = buffer;
                int bufferSize = buffer.GetLength(0);
                object obj3 = bufferSize;
                sdk2.WrGetEyefinityConfig(obj1, ref obj2, ref obj3);
                buffer = obj2 as byte[];
            }
            catch (Exception ex)
            {
                ReportError("WrGetEyefinityConfig", ex);
            }
        }

    }

    /// <summary>
    /// Numbering is separate from SdkWrapper.EDID_ITEM; the values here are not SDK item ids.
    /// </summary>
    public enum EDID_INFO
    {
        /// <summary>
        /// The value is used as an index into DdcInfo.EdidInfo. Slot 0 has no entry in EdidItems,
        /// so ReadDisplay never fills it.
        /// </summary>
        empty = 0,
        manufacturer = 1,
        pnpId = 2,
        serialNumber = 3,
        description = 4,
        displayName = 5,
    }

    /// <summary>
    /// The DDC plug-in: detects the displays through the SDK and publishes one wrapper a control
    /// code, which keeps its bindings when the displays are detected again.
    /// </summary>
    public class DDCMgr : IPlugin, IDdc, IDdcService
    {
        /// <summary>
        /// The drivers that the SDK may use, in the form it takes.
        /// </summary>
        private const string DriverList = @"pdi_nv2.dll, pdi_ati3.dll, pdi_intel.dll, vista.dll, null.dll";

        /// <summary>
        /// Ties each EdidInfo slot to the SDK item read for it. Adding a slot means adding both an
        /// EDID_INFO value and an entry here.
        /// </summary>
        private static readonly Dictionary<EDID_INFO, SdkWrapper.EDID_ITEM> EdidItems = new Dictionary<EDID_INFO, SdkWrapper.EDID_ITEM>
        {
            { EDID_INFO.manufacturer, SdkWrapper.EDID_ITEM.MANUFACTURER_ID },
            { EDID_INFO.pnpId, SdkWrapper.EDID_ITEM.PNP_ID },
            { EDID_INFO.serialNumber, SdkWrapper.EDID_ITEM.SERIAL_NUMBER },
            { EDID_INFO.description, SdkWrapper.EDID_ITEM.DISPLAY_DESCRIPTION },
            { EDID_INFO.displayName, SdkWrapper.EDID_ITEM.DISPLAY_NAME },
        };

        /// <summary>
        /// Holds the latest description passed to UpdateEnumProgress. GetData returns this same
        /// object for EnumProgressMsg, so anything bound to it sees each update.
        /// </summary>
        private readonly pdiStringBase m_EnumProgressMsg = new pdiStringBase();
        /// <summary>
        /// Holds one wrapper per control code ever found. Entries are only added, never removed, so
        /// a code that disappears keeps its wrapper, with a null source, after the next Start. The
        /// sorted keys make Wrapers list the codes in ascending order.
        /// </summary>
        private readonly SortedDictionary<int, VCPWraper> m_Wrapers = new SortedDictionary<int, VCPWraper>();
        /// <summary>
        /// The callbacks of the asynchronous reads not yet answered, by display and code.
        /// </summary>
        private readonly Dictionary<long, WorkResultDelegate> m_PendingReads = new Dictionary<long, WorkResultDelegate>();
        /// <summary>
        /// False until the first enumeration; later Start calls re-enumerate instead.
        /// </summary>
        private bool m_Enumerated;

        public string Name
        {
            get
            {
                return PluginNames.DDC.ToString();
            }
        }

        /// <summary>
        /// Replaced by the list from the latest InitDdcData call.
        /// </summary>
        public List<DdcInfo> DdcInfos { get; private set; } = new List<DdcInfo>();

        public ICollection<VCPWraper> Wrapers
        {
            get
            {
                return m_Wrapers.Values;
            }
        }

        /// <summary>
        /// Detects the displays on the calling thread and publishes their controls. Without a
        /// supported driver no display is found.
        /// </summary>
        public void Start()
        {
            // The list is filled while the SDK is locked and handed to InitDdcData only after the
            // lock is released.
            List<DdcInfo> ddcInfos = new List<DdcInfo>();
            // LockDDC and the finally block pair every Start with an unlock, even when driver
            // selection throws.
            LockDDC();
            try
            {
                UpdateEnumProgress(0, "Starting the display SDK");
                string driverPath = AppDomain.CurrentDomain.BaseDirectory;
                string manId = string.Empty;
                SdkWrapper.Initialize(ref driverPath, ref manId);
                // This is the only call here that can throw NoSupportedDriversFoundException. It
                // comes before any display is read, so the list is still empty when the catch
                // runs.
                SdkWrapper.WrSelectDriver(DriverList);
                UpdateEnumProgress(10, "Detecting displays");
                if (m_Enumerated)
                {
                    SdkWrapper.WrReEnum();
                }
                else
                {
                    SdkWrapper.WrEnum();
                }
                m_Enumerated = true;
                uint attached = 0;
                SdkWrapper.WrGetAttachedMonitorsIndices(ref attached);
                // Each set bit selects a display id. For example, a mask of 5 (binary 101) reads
                // displays 0 and then 2. Bits 0 to 31 cover the whole mask.
                for (int id = 0; id < 32; id++)
                {
                    if ((attached & (1u << id)) != 0)
                    {
                        // Every display reports 50 percent, so the text changes between displays
                        // but the number does not.
                        UpdateEnumProgress(50, string.Format("Reading display {0}", id));
                        ddcInfos.Add(ReadDisplay(id));
                    }
                }
                UpdateEnumProgress(100, string.Format("{0} display(s) found", ddcInfos.Count));
            }
            catch (NoSupportedDriversFoundException ex)
            {
                pdiLog.Add(ex);
                UpdateEnumProgress(100, "No supported display driver was found");
            }
            finally
            {
                UnLockDDC();
            }
            // Runs even after a driver failure; with an empty list, every existing wrapper is
            // pointed at null.
            InitDdcData(ddcInfos);
        }

        /// <summary>
        /// A failed read leaves its field null, because each wrapper sets its out argument to null
        /// first.
        /// </summary>
        private static DdcInfo ReadDisplay(int id)
        {
            DdcInfo info = new DdcInfo();
            info.DispId = (uint)id;
            foreach (KeyValuePair<EDID_INFO, SdkWrapper.EDID_ITEM> item in EdidItems)
            {
                // The out target is the array slot for the EDID_INFO value, so the results land at
                // indexes 1 to 5.
                SdkWrapper.WrEDIDGetInfo(id, (int)item.Value, out info.EdidInfo[(int)item.Key]);
            }
            SdkWrapper.WrEDID(id, out info.Edid);
            SdkWrapper.WrCapsGetString(id, out info.Caps);
            return info;
        }

        /// <summary>
        /// Because the COM object is created only once, in the static constructor, a Start after
        /// Stop fails at driver selection and finds no displays.
        /// </summary>
        public void Stop()
        {
            SdkWrapper.Release();
        }

        /// <summary>
        /// Returns the progress string for EnumProgressMsg; otherwise returns the wrapper whose
        /// code is the name read as hexadecimal. For example, "14" finds code 0x14 (20), while
        /// "0x14" fails to parse with HexNumber and gives null, as does an unknown code.
        /// </summary>
        public IPdiData GetData(string name)
        {
            if (name == "EnumProgressMsg")
            {
                return m_EnumProgressMsg;
            }
            int code;
            VCPWraper wraper = null;
            if (int.TryParse(name, NumberStyles.HexNumber, null, out code))
            {
                m_Wrapers.TryGetValue(code, out wraper);
            }
            return wraper;
        }

        /// <summary>
        /// No commands are offered; every name gives null.
        /// </summary>
        public IPdiCommand GetCommand(string name)
        {
            return null;
        }

        /// <summary>
        /// The 1 or 0 from WrSynLock is dropped, so callers are not told when the lock call fails.
        /// </summary>
        public void LockDDC()
        {
            SdkWrapper.WrSynLock();
        }

        public void UnLockDDC()
        {
            SdkWrapper.WrSynUnLock();
        }

        /// <summary>
        /// The percentage is logged with the text, but only the text is stored, so
        /// GetData("EnumProgressMsg") carries no percentage.
        /// </summary>
        public void UpdateEnumProgress(int progress, string description)
        {
            pdiLog.Info("[{0}%] {1}", progress, description);
            m_EnumProgressMsg.Value = description;
        }

        /// <summary>
        /// Makes a VCP for each code of each display and points each code's wrapper at the first
        /// display's VCP, or at null where that display has none.
        /// </summary>
        public void InitDdcData(List<DdcInfo> ddcInfos)
        {
            DdcInfos = ddcInfos;
            Dictionary<int, VCP> firstDisplay = null;
            foreach (DdcInfo info in ddcInfos)
            {
                Dictionary<int, VCP> vcps = new Dictionary<int, VCP>();
                // The codes come from the capability string. A code with a value list becomes a
                // discrete VCP; a code without one becomes a range VCP.
                foreach (KeyValuePair<int, List<int>> code in ParseVcpList(info.Caps))
                {
                    VCP vcp = (code.Value == null) ? new VCP(code.Key, info.DispId, this) : new VCP(code.Key, info.DispId, code.Value, this);
                    // Update reads the range and current value from the display and, when the read
                    // succeeds, waits for the UI thread to apply them, so this loop may block once
                    // per code on each display.
                    vcp.Update();
                    vcps[code.Key] = vcp;
                    // A wrapper is made once per code and reused on later runs, which keeps
                    // existing bindings pointed at the same object.
                    if (!m_Wrapers.ContainsKey(code.Key))
                    {
                        m_Wrapers[code.Key] = new VCPWraper(code.Key);
                    }
                }
                // Only the first entry of the list supplies sources; in lists built by Start, that
                // is the lowest attached id. The ?? keeps the first dictionary.
                firstDisplay = firstDisplay ?? vcps;
            }
            // Every wrapper is updated, including those from earlier runs whose code the first
            // display lacks; those get null and report IsValid false.
            foreach (VCPWraper wraper in m_Wrapers.Values)
            {
                VCP vcp = null;
                if (firstDisplay != null)
                {
                    firstDisplay.TryGetValue(wraper.CMD, out vcp);
                }
                // Setting VcpSource rebuilds the wrapper's label copy and raises change
                // notification only when the source actually differs.
                wraper.VcpSource = vcp;
            }
        }

        /// <summary>
        /// The codes of the vcp(...) list of a capabilities string, each with the value list that
        /// follows it, as in 14(01 05 08), or null where none does.
        /// </summary>
        private static Dictionary<int, List<int>> ParseVcpList(string caps)
        {
            Dictionary<int, List<int>> codes = new Dictionary<int, List<int>>();
            // Upper-casing makes the search for "vcp(" case-insensitive and turns hex letters into
            // A to F.
            string text = (caps ?? string.Empty).ToUpperInvariant();
            int at = text.IndexOf("VCP(");
            int last = -1;
            List<int> values = null;
            // The loop starts just after "VCP(" and does not run when that text is absent, giving
            // an empty result. For example, vcp(10 14(01 05) 60) gives 0x10 with null, 0x14 with
            // [1, 5] and 0x60 with null; the final ")" arrives with no open value list and stops
            // the scan.
            for (int i = at + 4; at >= 0 && i < text.Length; i++)
            {
                char c = text[i];
                // An opening parenthesis after a code starts that code's value list and replaces
                // its null entry.
                if (c == '(' && last >= 0)
                {
                    codes[last] = values = new List<int>();
                }
                else if (c == ')')
                {
                    // A closing parenthesis with no open list marks the end of the vcp(...) group;
                    // anything after it is ignored.
                    if (values == null)
                    {
                        break;
                    }
                    values = null;
                }
                else if (Uri.IsHexDigit(c) && i + 1 < text.Length)
                {
                    // Two characters are read as one hex byte, and i++ skips the second; for
                    // example, "1A" gives 26.
                    int n = Convert.ToInt32(text.Substring(i++, 2), 16);
                    if (values != null)
                    {
                        values.Add(n);
                    }
                    else
                    {
                        // A new code is recorded with null and kept as last, so a following "("
                        // can attach values to it. A repeated code overwrites the earlier entry,
                        // including any list it had.
                        codes[last = n] = null;
                    }
                }
            }
            return codes;
        }

        /// <summary>
        /// The 0 or 1 from the wrapper is discarded, so VCP is not told when a write fails the
        /// reply check.
        /// </summary>
        public void SendVCPCommand(uint dispId, int cmd, short value)
        {
            SdkWrapper.WrDDCSendVCPCommandRtn((int)dispId, cmd, value);
        }

        public bool GetDdcRange(uint dispId, int cmd, ref int min, ref int max, ref int current)
        {
            // Only a reply that passes the check counts as success, yet min, max and current may
            // already have changed when this returns false.
            return SdkWrapper.WrDDCGetRangeRtn((int)dispId, cmd, ref min, ref max, ref current) == 1;
        }

        /// <summary>
        /// Keeps the callback as the pending read of that display and code, and reads on a worker
        /// thread; the result comes through UpdateVCP, a failed read as a failed result.
        /// </summary>
        public void GetDdcRangeAsync(uint dispId, int cmd, WorkResultDelegate callback)
        {
            lock (m_PendingReads)
            {
                WorkResultDelegate pending;
                m_PendingReads.TryGetValue(PendingKey((int)dispId, cmd), out pending);
                // Adding to the existing delegate means several requests for the same display and
                // code made before a reply all share one result; for example, after two
                // BeginUpdate calls the first read to finish fires both callbacks, and the later
                // read finds nothing pending.
                m_PendingReads[PendingKey((int)dispId, cmd)] = pending + callback;
            }
            // The read itself runs outside the lock, and the pending entry is stored before the
            // work is queued.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                try
                {
                    int min = 0;
                    int max = 0;
                    int current = 0;
                    // On success the range goes through UpdateVCP, which clamps current and fires
                    // the callbacks.
                    if (GetDdcRange(dispId, cmd, ref min, ref max, ref current))
                    {
                        UpdateVCP((int)dispId, cmd, min, max, current);
                    }
                    else
                    {
                        // The ?. skips the call when an earlier read for the same key has already
                        // taken the callbacks.
                        TakePendingRead((int)dispId, cmd)?.Invoke(cmd, new WorkItemResult(false));
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the read or the callbacks are logged here and do not reach
                    // the thread pool, where an unhandled exception would end the process.
                    pdiLog.Add(ex);
                }
            });
        }

        /// <summary>
        /// Bounds current into min..max and completes the pending read of that display and code;
        /// false when none is pending.
        /// </summary>
        public bool UpdateVCP(int dispid, int cmd, int min, int max, int current)
        {
            // Because the entry is taken first, each pending callback fires at most once, whether
            // this call or a failed read gets there first.
            WorkResultDelegate pending = TakePendingRead(dispid, cmd);
            if (pending == null)
            {
                return false;
            }
            // For example, min 0, max 100 and current 120 give 100; current -5 gives 0.
            current = Math.Max(min, Math.Min(max, current));
            // The callbacks run on the calling thread, here the pool worker; VCP queues its own UI
            // update.
            pending(cmd, new GetDdcRangeResult((uint)dispid, cmd, min, max, current));
            return true;
        }

        private WorkResultDelegate TakePendingRead(int dispid, int cmd)
        {
            lock (m_PendingReads)
            {
                WorkResultDelegate pending;
                // Lookup and removal happen under the same lock as the store in GetDdcRangeAsync,
                // so a callback added concurrently is either taken now or left for the next read.
                if (m_PendingReads.TryGetValue(PendingKey(dispid, cmd), out pending))
                {
                    m_PendingReads.Remove(PendingKey(dispid, cmd));
                }
                return pending;
            }
        }

        private static long PendingKey(int dispid, int cmd)
        {
            // The display goes in the high 32 bits and the code in the low 32; for example,
            // display 1 and code 0x10 give 0x0000000100000010. Casting cmd to uint first stops a
            // negative code from sign-extending over the display bits.
            return ((long)dispid << 32) | (uint)cmd;
        }
    }
}

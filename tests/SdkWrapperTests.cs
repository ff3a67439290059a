/*
 * Calls SdkWrapper's static methods directly after Plugins.Start and checks that each stored value
 * reads back for the display it was set on. Capability support is answered from display 1's
 * capability string and follows it when the string is replaced. Power consumption values go
 * through a registry table that is created first and then addressed by one key string for both the
 * table pointer and the data. The colour test fills three buffers for display 0 and reads each
 * back into one shared array. It then decodes an Eyefinity buffer sized by Marshal.SizeOf of
 * EyefinityInfoStruct.
 */
using System;
using System.Runtime.InteropServices;

using DDCPlugIn;
using Xunit;

namespace Tests
{
    public class SdkWrapperTests
    {
        [Fact]
        public void Capabilities_AreReadCheckedAndReplaced()
        {
            Plugins.Start();
            string caps;

            Assert.True(SdkWrapper.WrCapsGetString(1, out caps));
            Assert.StartsWith("(prot(monitor)type(lcd)model(DT27)", caps);
            // The reported size equals the string's Length, so no terminator is counted.
            Assert.Equal(caps.Length, SdkWrapper.WrCapsGetSize(1));
            Assert.True(SdkWrapper.WrCapsIsCapSupported(1, 0x14));
            Assert.False(SdkWrapper.WrCapsIsCapSupported(1, 0x62));
            // After the string is replaced with one listing only 10 and 12, code 14 is no longer
            // supported. Support therefore follows the current string.
            SdkWrapper.WrCapsSetString(1, "vcp(10 12)");
            SdkWrapper.WrCapsGetString(1, out caps);
            Assert.Equal("vcp(10 12)", caps);
            Assert.False(SdkWrapper.WrCapsIsCapSupported(1, 0x14));
        }

        [Fact]
        public void PowerConsumption_ReadsBackWhatIsSet()
        {
            Plugins.Start();
            string key = @"SOFTWARE\Example Vendor\DTune\Power";
            int[] displays = { 0, 1 };
            byte[] table = { 1, 2, 3, 4 };
            uint entries = 0;
            uint location = 0;
            byte[] read;

            SdkWrapper.WrCreatePowerConsumptionRegistryTable();
            SdkWrapper.WrSetPowerConsumptionDisplays(2, ref displays);
            // After displays 0 and 1 are set, the getter returns 3, not the count 2 that was
            // passed in.
            Assert.Equal(3, SdkWrapper.WrGetPowerConsumptionDisplays());
            // The same key string is used to locate both the pointer, with 4 entries at 0x200, and
            // the table data.
            SdkWrapper.WrSetPowerConsumptionTablePointer(ref key, 4, 0x200);
            SdkWrapper.WrGetPowerConsumptionTablePointer(ref key, ref entries, ref location);
            Assert.Equal(new uint[] { 4, 0x200 }, new[] { entries, location });
            SdkWrapper.WrSetPowerConsumptionTableData(ref key, ref table);
            SdkWrapper.WrGetPowerConsumptionTableData(ref key, out read);
            Assert.Equal(table, read);
        }

        [Fact]
        public void GpuColour_BuffersReadBackEachOnItsOwn()
        {
            Plugins.Start();
            byte[] gamut = { 1, 2, 3, 4 };
            byte[] coefficients = { 5, 6, 7, 8 };
            byte[] regamma = { 9, 10, 11, 12 };
            // One 4-byte array is reused for every read. Each Get overwrites all of it, so each
            // comparison shows that gamut, coefficients and regamma are kept apart.
            byte[] read = new byte[4];

            SdkWrapper.WrSetDisplayGamut(0, ref gamut);
            SdkWrapper.WrSetDisplayReGammaCoefficients(0, ref coefficients);
            SdkWrapper.WrSetDisplayReGamma(0, ref regamma);
            Assert.True(SdkWrapper.WrGetDisplayGamut(0, ref read));
            Assert.Equal(gamut, read);
            Assert.True(SdkWrapper.WrGetDisplayReGammaCoefficients(0, ref read));
            Assert.Equal(coefficients, read);
            SdkWrapper.WrGetDisplayReGamma(0, ref read);
            Assert.Equal(regamma, read);

            byte[] eyefinity = new byte[Marshal.SizeOf(typeof(EyefinityInfoStruct))];
            SdkWrapper.WrGetEyefinityConfig(0, ref eyefinity);
            // Offsets 12 and 16 are read as Int32 values with BitConverter, giving 1920 and 1080.
            Assert.Equal(new[] { 1920, 1080 }, new[] { BitConverter.ToInt32(eyefinity, 12), BitConverter.ToInt32(eyefinity, 16) });
        }
    }
}

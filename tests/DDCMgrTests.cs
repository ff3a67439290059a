/*
 * Checks what DDCMgr publishes after Plugins.Start runs against the two-monitor data file: EDID
 * strings per display, one VCP wrapper per code, progress messages, and how range and discrete
 * controls write to the monitor. Each test starts the plug-ins again. Writes are checked by
 * reading the monitor back through Plugins.MonitorValue, not the wrapper, so each assertion sees
 * what reached display 0 or 1. The last tests cover asynchronous reads through BeginUpdate and a
 * repeated Start that gives existing wrappers a new source.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using DDCPlugIn;
using DTuneInterface;
using Xunit;

namespace Tests
{
    public class DDCMgrTests
    {
        [Fact]
        public void Start_FindsBothDisplaysAndPublishesEachCode()
        {
            DDCMgr ddc = Plugins.Start();

            // Display names come out in the data file's order, so index 1 is the 27 in display
            // whose EDID fields are checked next by casting each EDID_INFO member to an index.
            Assert.Equal(new[] { "EXV DT24", "EXV DT27" }, ddc.DdcInfos.Select(d => d.EdidInfo[(int)EDID_INFO.displayName]));
            Assert.Equal(new[] { "EXV", "DT27B0002", "EXV2702", "27in LCD" },
                new[] { EDID_INFO.manufacturer, EDID_INFO.serialNumber, EDID_INFO.pnpId, EDID_INFO.description }
                    .Select(item => ddc.DdcInfos[1].EdidInfo[(int)item]));
            // There is one wrapper for each code across both displays, in ascending order. GetData
            // takes the code as upper-case hex, so "DC" returns that same instance.
            Assert.Equal(new[] { 0x02, 0x04, 0x10, 0x12, 0x14, 0x60, 0x62, 0xDC, 0xDF }, ddc.Wrapers.Select(w => w.CMD));
            Assert.Same(ddc.Wrapers.First(w => w.CMD == 0xDC), ddc.GetData("DC"));
            // Value holds the brightness read during Start, 75 here.
            Assert.Equal(75, ddc.GetData("10").Value);

            // The handler is attached before the second Start, so only messages from that run are
            // collected.
            pdiStringBase message = (pdiStringBase)ddc.GetData("EnumProgressMsg");
            List<string> messages = new List<string>();
            message.PropertyChanged += (s, e) => messages.Add(message.Value);
            ddc.Start();
            Assert.Contains("Detecting displays", messages);
            Assert.Equal("2 display(s) found", messages.Last());
        }

        [Fact]
        public void Start_WithoutSupportedDriver_FindsNoDisplay()
        {
            // Renaming the driver line leaves detection nothing to use. WithData clears the
            // environment variable and deletes the temp file afterwards, so later tests see the
            // unedited data again.
            Plugins.WithData(data => data.Replace("driver pdi_ati3.dll", "driver pdi_other.dll"), () =>
            {
                DDCMgr ddc = Plugins.Start();

                Assert.Empty(ddc.DdcInfos);
                Assert.Equal("No supported display driver was found", ddc.GetData("EnumProgressMsg").Value);
            });
        }

        [Fact]
        public void RangeControl_SendsValuesUpToItsMax()
        {
            IPdiData brightness = Plugins.Start().GetData("10");

            // 100 is accepted; 101 is not sent, so display 0 keeps 100. Display 1 stays at 40, so
            // these writes reach only display 0.
            brightness.Value = 100;
            Assert.Equal(100, Plugins.MonitorValue(0, 0x10));
            brightness.Value = 101;
            Assert.Equal(100, Plugins.MonitorValue(0, 0x10));
            Assert.Equal(40, Plugins.MonitorValue(1, 0x10));
        }

        [Fact]
        public void DiscreteControl_SendsByIndexAndLabelOnly()
        {
            VCPWraper preset = (VCPWraper)Plugins.Start().GetData("14");

            // Index 2 sends 8 and the label "RGB" sends 1. Assigning Value directly on this
            // discrete control sends nothing, so 1 remains.
            preset.Index = 2;
            Assert.Equal(8, Plugins.MonitorValue(0, 0x14));
            preset.Label = "RGB";
            Assert.Equal(1, Plugins.MonitorValue(0, 0x14));
            preset.Value = 3;
            Assert.Equal(1, Plugins.MonitorValue(0, 0x14));
        }

        [Fact]
        public async Task BeginUpdate_CallbackSeesTheMonitorsValue()
        {
            DDCMgr ddc = Plugins.Start();
            VCPWraper contrast = (VCPWraper)ddc.GetData("12");
            // Writing 33 straight to the monitor after Start leaves the wrapper's value stale
            // until BeginUpdate reads it again.
            SdkWrapper.WrDDCSendVCPCommandRtn(0, 0x12, 33);
            TaskCompletionSource<object> seen = new TaskCompletionSource<object>();

            // The callback may run later and on another thread, so its result is passed back
            // through a TaskCompletionSource.
            Assert.True(contrast.BeginUpdate(id => seen.SetResult(contrast.Value), null));
            // The 5 second delay fails the test instead of hanging if the callback never runs.
            Assert.Same(seen.Task, await Task.WhenAny(seen.Task, Task.Delay(5000)));
            Assert.Equal(33, await seen.Task);
            Assert.False(ddc.UpdateVCP(0, 0x12, 0, 100, 50));
        }

        [Fact]
        public void Redetection_SwapsTheWrappersSource()
        {
            DDCMgr ddc = Plugins.Start();
            VCPWraper brightness = (VCPWraper)ddc.GetData("10");
            // A second Start keeps the same wrapper object but gives it a new VcpSource. The
            // handler is attached after Start, so only later changes count.
            VCP replaced = brightness.VcpSource;
            ddc.Start();
            int changes = 0;
            brightness.PropertyChanged += (s, e) => changes++;

            Assert.NotSame(replaced, brightness.VcpSource);
            // The old source is detached: changing it raises nothing on the wrapper. Setting the
            // wrapper writes 31 through to the new source and raises PropertyChanged.
            replaced.Value = 30;
            Assert.Equal(0, changes);
            brightness.Value = 31;
            Assert.Equal(31, brightness.VcpSource.Value);
            Assert.NotEqual(0, changes);
        }
    }
}

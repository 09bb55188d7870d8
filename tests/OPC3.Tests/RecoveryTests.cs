/*
 * Exercises the form's recovery paths while sampling every 250 ms. After a histogram arrives with
 * a wrong checksum, the form stops, logs the packet and writes to the device, and then sampling
 * resumes. The USB connection recheck keeps sampling while the adapter answers. Once the process
 * has exited, the recheck disconnects, stops sampling and drops COM7 from the used-interfaces
 * file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace OPC3.Tests
{
    public class RecoveryTests
    {
        [Fact]
        public void AHistogramWithAWrongChecksumStopsRecoversAndSamplingGoesOn()
        {
            Session.Run("--bad-crc 3", session =>
            {
                session.StartSampling(DialogResult.No);
                // The wrong checksum comes from the --bad-crc 3 option, and the wait allows up to
                // 15 s for it to show up in the log.
                Assert.True(Ui.Pump(() => session.Log.Text.Contains("Datapacket error"), 15000));
                Assert.Contains("Stopping Sampling", session.Log.Text);
                Assert.Contains("0 7 9 146", session.Log.Text);
                // Sampling counts as recovered only after the process reports the expected write
                // and two more histograms plus a rolling-mean line follow.
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x03: 03")));
                Assert.True(session.Sampling);
                int read = session.Histograms;
                Assert.True(Ui.Pump(() => session.Histograms >= read + 2 && session.Log.Text.Contains("RollMean_PM10")));
                Assert.Equal("Connected", session.Connection);
            });
        }

        [Fact]
        public void ThePortReCheckReopensThePortOrDisconnectsWhenTheAdapterIsGone()
        {
            Session.Run("", session =>
            {
                session.StartSampling(DialogResult.No);
                Assert.True(Ui.Pump(() => session.Histograms >= 3));
                Timer recheck = session.Control<Timer>("timer_USBConnChk");
                string usedInterfaces = session.Form.Get<string>("OPCUsedInterfaceFilename");
                Assert.Contains(Session.Port, File.ReadAllLines(usedInterfaces));

                // The timer's Tick handler is called directly instead of waiting for its own
                // interval.
                session.Form.Call("timer_USBConnChk_Tick", recheck, EventArgs.Empty);
                Assert.True(session.Sampling);
                int read = session.Histograms;
                Assert.True(Ui.Pump(() => session.Histograms >= read + 2));

                // Once the process has exited, COM7 no longer answers, so the next recheck has to
                // disconnect.
                session.StopStandIn();
                session.Form.Call("timer_USBConnChk_Tick", recheck, EventArgs.Empty);
                Assert.Equal("Not connected", session.Connection);
                Assert.False(session.Sampling);
                Assert.DoesNotContain(Session.Port, File.ReadAllLines(usedInterfaces));
            });
        }
    }
}

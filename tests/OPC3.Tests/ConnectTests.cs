/*
 * Drives port selection on the main form against the UsbIssStandIn process on COM7. When a sensor
 * answers, it checks the adapter and device details in the log, the sampling controls and the
 * histogram's x-axis labels. When none answers, it checks for "Not connected" with the Start
 * sampling button hidden.
 */
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace OPC3.Tests
{
    public class ConnectTests
    {
        [Fact]
        public void ChoosingTheAdaptersPortConnectsToTheSensor()
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                Assert.Equal("Connected", session.Connection);
                string log = session.Log.Text;
                Assert.Contains("Found USB-ISS Version 9", log);
                Assert.Contains("USBISS SerialNo = 00031415", log);
                Assert.Contains("Device Info String = OPC-R1", log);
                Assert.Contains("Device SerNo = SN 000123", log);
                Assert.Contains("Device type set to OPC_R1", log);
                Assert.Contains("Firmware version = 2", log);
                Assert.True(session.Form.Get<Button>("button_StartSampling").Visible);
                Assert.True(session.Form.Get<Label>("label_Laser").Visible);
                Axis axis = session.Form.Get<Chart>("chart1").ChartAreas[0].AxisX;
                // Sixteen bins have seventeen boundaries, so label 16 is the last one; after
                // connecting, the labels are in μm, running from 0.35 up to 17.5.
                Assert.Equal("0.35", axis.CustomLabels[0].Text);
                Assert.Equal("17.5", axis.CustomLabels[16].Text);
            });
        }

        [Theory]
        [InlineData("--no-sensor", Session.Port)]
        [InlineData("", "None")]
        public void APortWithNoSensorAnsweringLeavesItNotConnected(string options, string port)
        {
            // There are two ways to get no answer: the process started with --no-sensor on the
            // real port, or the default process with the "None" entry chosen.
            Session.Run(options, session =>
            {
                session.Choose(port);
                Assert.Equal("Not connected", session.Connection);
                Assert.False(session.Form.Get<Button>("button_StartSampling").Visible);
            });
        }
    }
}

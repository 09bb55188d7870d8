/*
 * Checks OPC3's sensor commands end to end. Each test starts a Session with arguments for the
 * simulated sensor in Device, chooses its port, and then acts through control clicks, key presses
 * or text placed in the log box. Message box answers are queued before the action that asks the
 * question, and Ui.Pump waits until a condition holds. Results are checked in two places: the
 * form's log text, and the lines Device prints, such as write 0x03: 02 with the written bytes in
 * hex, or command 0x41 for commands that carry no data.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace OPC3.Tests
{
    public class CommandTests
    {
        [Fact]
        public void LaserFanAndLaserValueAreWrittenKeepingTheOtherPowerBit()
        {
            // Device starts with power 3, both bits set. The writes expected below show that bit 0
            // follows the laser and bit 1 the fan: laser off gives 02, then fan off gives 00, then
            // laser on gives 01.
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                Label laser = session.Control<Label>("label_Laser"), fan = session.Control<Label>("label_Fan");
                session.Form.Call("label_Laser_Click", laser, EventArgs.Empty);
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x03: 02")));
                Assert.Equal(Color.Red, laser.BackColor);
                Assert.Equal(Color.Lime, fan.BackColor);
                session.Form.Call("label_Fan_Click", fan, EventArgs.Empty);
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x03: 00")));
                session.Form.Call("label_Laser_Click", laser, EventArgs.Empty);
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x03: 01")));
                Assert.Equal(Color.Lime, laser.BackColor);
                Assert.Equal(Color.Red, fan.BackColor);
                // 150 is 0x96, and Device logs written bytes in hex, so this value reaches the
                // sensor as write 0x04: 96.
                session.Control<NumericUpDown>("numericUpDown_Laser").Value = 150;
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x04: 96")));

                session.ReadWithCtrlR();
                string log = session.Log.Text;
                Assert.Contains("Laser digital pot setting\n150\n", log);
                Assert.Contains("Peripheral/laser power\nTrue\n", log);
                Assert.Contains("Fan power\nFalse\n", log);
            });
        }

        [Fact]
        public void CtrlRShowsSerialNumberInfoFirmwareAndConfiguration()
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                session.ReadWithCtrlR();
                string log = session.Log.Text;
                Assert.StartsWith("SerNo: SN 000123", log);
                Assert.Contains("\nOPC-R1 stand-in Firmware 2.00", log);
                // Command 0x12 returns the bytes 2 and 0, which appear as version 2.0.
                Assert.Contains("Numeric Firmware version = 2.0\n", log);
                // Device keeps a validation period of 120 and a maximum TOF of 960, printed as
                // 2.50 and 20.00, so the form divides both by 48. The ADC bounds 87 and 115 are
                // 0.35 and 0.46 µm times 250, truncated by the ushort cast.
                Assert.Contains("Particle validation period (us)\n2.50\nMaximum TOF (us)\n20.00\nBin boundaries ADC op\n87\n115\n", log);
                Assert.Contains("Bin boundaries in microns\n0.35\n0.46\n", log);
                Assert.Contains("Preset bin weighting\n0\nBin weightings\n1.00\n", log);
                Assert.Contains("Sample flow rate (ml/s)\n5.5\n", log);
                Assert.Contains("PM values (A, B, C) (um)\n1\n2.5\n10\n", log);
            });
        }

        [Fact]
        public void CtrlWWritesTheEditedConfigurationAndKeepsWhatTheLogLacks()
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                session.ReadWithCtrlR();
                string printed = session.Log.Text;
                session.Log.Text = printed.Replace("Maximum TOF (us)\n20.00", "Maximum TOF (us)\n25.00")
                    .Replace("PM values (A, B, C) (um)\n1\n", "PM values (A, B, C) (um)\n0.1\n");
                Ui.AnswerMessageBox(DialogResult.Yes);
                session.Press("ctrl+w", () => session.Log.Text.EndsWith("Write OK\n"));
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x3A:")));
                // The write ends with cutA, cutB and cutC as little-endian floats: 0.1 is
                // CD-CC-CC-3D, 2.5 is 00-00-20-40 and 10 is 00-00-20-41. Then come tofToSfr 0x3C,
                // validation period 0x78 (120) and maximum TOF 25 × 48 = 1200, written as B0-04.
                Assert.EndsWith("-CD-CC-CC-3D-00-00-20-40-00-00-20-41-3C-78-B0-04", session.DeviceLog.Last(line => line.StartsWith("write 0x3A:")));

                session.ReadWithCtrlR();
                Assert.Contains("Maximum TOF (us)\n25.00\n", session.Log.Text);
                Assert.Contains("PM values (A, B, C) (um)\n0.1\n2.5\n10\n", session.Log.Text);

                // Only one heading in the log, after 300 other lines: every other value is written back as it was.
                session.Log.Text = new string('\n', 300) + "Particle validation period (us)\n3.00\n";
                Ui.AnswerMessageBox(DialogResult.Yes);
                session.Press("ctrl+w", () => session.Log.Text.EndsWith("Write OK\n"));
                session.ReadWithCtrlR();
                // Validation period 3.00 goes out as 144 and reads back as 3.00. Every other line
                // must match the first read, apart from the two earlier edits.
                Assert.Equal(printed.Replace("validation period (us)\n2.50", "validation period (us)\n3.00")
                    .Replace("Maximum TOF (us)\n20.00", "Maximum TOF (us)\n25.00").Replace("PM values (A, B, C) (um)\n1\n", "PM values (A, B, C) (um)\n0.1\n"),
                    session.Log.Text);

                session.StartSampling(DialogResult.No);
                Assert.True(Ui.Pump(() => session.Log.Text.Contains("RollMean_PM10")));
                // With cut A at 0.1 µm no bin qualifies, since Device sums only bins whose mid
                // diameter is at most the cut, and the smallest is (0.35 + 0.46) / 2 = 0.405 µm.
                // So PM A is 0, while PM10 gets counts.
                Assert.Contains("PM0.1 = 0.00 μg/m³", session.Log.Text);
                Assert.DoesNotContain("PM10 = 0.00 μg/m³", session.Log.Text);
            });
        }

        [Fact]
        public void AConfigurationLineThatDoesNotParseStopsTheWriteAndTheSensorRecovers()
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                session.Log.Text = "PM values (A, B, C) (um)\nsmall\n2.5\n10\n";
                Ui.AnswerMessageBox(DialogResult.Yes);
                session.Press("ctrl+w", () => session.Log.Text.Contains("ERROR WriteConfig "));
                // Device drops an unfinished data phase after more than 2 s without traffic.
                // Waiting 2.1 s lets any data phase left open expire before the next read.
                Ui.Pump(() => false, 2100);
                session.ReadWithCtrlR();
                Assert.Contains("PM values (A, B, C) (um)\n1\n2.5\n10\n", session.Log.Text);
                Assert.False(session.DeviceSaid("write 0x3A:"));
            });
        }

        /// <summary>
        /// For ctrl+shift+w the weighting index 3 is taken from the log text; the other keys need
        /// no log text.
        /// </summary>
        [Theory]
        [InlineData("ctrl+shift+w", "write 0x05: 03", "Preset bin weighting\n3\n")]
        [InlineData("ctrl+s", "write 0x43: 3F-3C-3F-3C-43", "")]
        [InlineData("ctrl+b", "command 0x41", "")]
        [InlineData("ctrl+shift+b", "command 0x06", "")]
        public void ConfirmedCommandsReachTheSensorAndNoSendsNothing(string keys, string sensorSays, string log)
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                session.Log.Text = log;
                Ui.AnswerMessageBox(DialogResult.No);
                // Ui.Answered reaching 1 shows the No question was asked. The 300 ms pump then
                // gives any command time to reach the sensor before the device log is checked.
                session.Press(keys, () => Ui.Answered == 1);
                Ui.Pump(() => false, 300);
                Assert.Empty(session.DeviceLog.Skip(1));

                Ui.AnswerMessageBox(DialogResult.Yes);
                session.Press(keys, () => session.Log.Text.EndsWith("Write OK\n"));
                Assert.True(Ui.Pump(() => session.DeviceSaid(sensorSays)));
            });
        }

        [Theory]
        [InlineData("LAB 42\nsecond line\n", "LAB 42")]
        [InlineData("", "")]
        public void CtrlShiftGWritesTheFirstLogLinePaddedTo60CharactersAsSerialNumber(string log, string serial)
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                session.Log.Text = log;
                Ui.AnswerMessageBox(DialogResult.Yes);
                session.Press("ctrl+shift+g", () => session.Log.Text.EndsWith("Write OK\n"));
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x11:")));
                // An empty first line is written as 60 spaces, the same padding Device uses for
                // its own serial.
                Assert.Equal("write 0x11: " + BitConverter.ToString(System.Text.Encoding.ASCII.GetBytes(serial.PadRight(60))), session.DeviceLog.Last());
                session.ReadWithCtrlR();
                Assert.StartsWith("SerNo: " + serial.PadRight(60) + "\n", session.Log.Text);
            });
        }

        [Theory]
        [InlineData("--mute 10 2", "ctrl+r", "ERROR ReadInfoStr 243\n", "SerNo:")]
        [InlineData("--mute 11 1", "ctrl+shift+g", "ERROR WriteSerNo 243\n", "Write OK")]
        public void AReplyThatTimesOutIsAnErrorAndNothingIsTakenFromIt(string standIn, string keys, string error, string notShown)
        {
            // Device answers the data phase of the muted command with no bytes. The 243 in the
            // expected error is 0xF3, the byte Device returns when it accepts a command.
            Session.Run(standIn, session =>
            {
                session.Choose(Session.Port);
                session.Log.Text = "LAB 42\n";
                Ui.AnswerMessageBox(DialogResult.Yes);
                session.Press(keys, () => session.Log.Text.Contains(error));
                Assert.DoesNotContain(notShown, session.Log.Text);
            });
        }

        [Fact]
        public void CtrlMTogglesMeanToFAndTheUhSkinOffersClockSpeedAndOffsetByte()
        {
            SaveSkin("UH");
            try
            {
                Session.Run("", session =>
                {
                    Assert.False(session.Control<Label>("label_LannonixWebsite").Visible);
                    Assert.False(session.Control<Label>("label_UH").Visible);
                    session.Choose(Session.Port);
                    Label meanToF = session.Control<Label>("label_MeanTOF");
                    session.Press("ctrl+m", () => meanToF.Visible);
                    session.Press("ctrl+m", () => !meanToF.Visible);
                    ComboBox clock = session.Control<ComboBox>("comboBox_ClkDiv");
                    session.Press("ctrl+f", () => clock.Visible);
                    Button offset = session.Control<Button>("button_offset1byte");
                    session.Press("ctrl+o", () => offset.Visible);
                    offset.PerformClick();
                    // Device answers any one-byte frame with one byte, so a single byte waiting on
                    // the port shows the offset byte was sent.
                    Assert.False(offset.Visible);
                    System.IO.Ports.SerialPort port = session.Control<System.IO.Ports.SerialPort>("USB_ISS");
                    Assert.True(Ui.Pump(() => port.BytesToRead == 1));
                });
            }
            finally
            {
                // This runs in finally so that a failed assertion does not leave the UH skin saved
                // for the other tests.
                SaveSkin("Standard");
            }
        }

        static void SaveSkin(string skin)
        {
            // Mono saves the settings that were not set as blank values: each is set to itself first.
            Properties.Settings settings = Properties.Settings.Default;
            foreach (System.Configuration.SettingsProperty property in settings.Properties)
                settings[property.Name] = settings[property.Name];
            settings.Skin = skin;
            settings.Save();
        }

        [Fact]
        public void ClosingConfirmedSwitchesLaserAndFanOffAndFreesThePort()
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                string usedInterfaces = session.Form.Get<string>("OPCUsedInterfaceFilename");
                Ui.AnswerMessageBox(DialogResult.No);
                // Answering No cancels the close: the form stays open and no power write is sent.
                session.Form.Close();
                Assert.True(session.Form.Visible && !session.Form.IsDisposed);
                Assert.False(session.DeviceSaid("write 0x03:"));

                Ui.AnswerMessageBox(DialogResult.Yes);
                session.Form.Close();
                // Answering Yes writes power 00, turning laser and fan off, and removes the port
                // from the file of used interfaces.
                Assert.True(Ui.Pump(() => session.DeviceSaid("write 0x03: 00")));
                Assert.False(session.Form.Visible);
                Assert.DoesNotContain(Session.Port, File.ReadAllLines(usedInterfaces));
            });
        }
    }
}

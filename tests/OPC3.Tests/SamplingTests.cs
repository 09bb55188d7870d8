/*
 * Covers sampling with UsbIssStandIn on COM7: the histogram timer, values logged and charted per
 * reading, interval limits, the start question and save dialog, CSV recording, rolling means over
 * ShortPeriod, the history chart over LongPeriod, and the checksum routine. Each test starts
 * through Session.StartSampling, answering Yes (record to a file) or No. It then polls the
 * process's output, where every histogram sent is logged, to wait for readings. Private periods
 * are set by reflection before sampling to keep runs short.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace OPC3.Tests
{
    public class SamplingTests
    {
        [Fact]
        public void SamplingReadsAHistogramEveryIntervalUntilStopped()
        {
            Session.Run("", session =>
            {
                session.StartSampling(DialogResult.No);
                Assert.True(session.Sampling);
                Assert.True(Ui.Pump(() => session.Histograms >= 4 && session.Log.Text.Contains("RollMean_PM10")));
                string log = session.Log.Text;
                Assert.StartsWith("Time elapsed (d, hh:mm:ss) = 0, 00:00:0", log);
                // The backreference \1 requires both checksums logged for a reading to be the same
                // number.
                Assert.Matches(@"Checksum = (\d+), Checksum2 = \1\r?\n", log);
                Assert.Matches(@"Histogram sampling period = \d+\.\d{4} s", log);
                Assert.Contains("SFR = 5.50 ml/s", log);
                Assert.Contains("#RejectLongTOF = ", log);
                Assert.Contains("SHT31 Temperature = 22.", log);
                Assert.Contains("SHT31 Relative Humidity = 4", log);
                Assert.Matches(@"PM2\.5 = \d+\.\d\d μg/m³", log);
                Assert.Matches(@"RollMean_PM1 = \d+\.\d\d", log);
                Assert.Matches(@"Count/s = \d+\.\d", session.Control<Label>("label_CountPerSec").Text);
                Assert.Matches(@"Count/ml = \d+\.\d\d", session.Control<Label>("label_ppml").Text);
                Assert.Equal(16, session.Control<Chart>("chart1").Series[0].Points.Count);
                Assert.NotEmpty(session.Control<Chart>("chart2").Series[3].Points);

                session.Control<Button>("button_StartSampling").PerformClick();
                Assert.False(session.Sampling);
                Assert.Equal("Start sampling", session.Control<Button>("button_StartSampling").Text);
                // After stopping, the test gives a reading already under way 300 ms to finish, and
                // the count taken then must not grow over the next 700 ms.
                Ui.Pump(() => false, 300);
                int read = session.Histograms;
                Ui.Pump(() => false, 700);
                Assert.Equal(read, session.Histograms);
            });
        }

        [Fact]
        public void HistogramCountsBecomeCountsPerSecondAndPerMl()
        {
            Session.Run("", session =>
            {
                session.StartSampling(DialogResult.No);
                Assert.True(Ui.Pump(() => session.Histograms >= 3));
                session.Control<Button>("button_StartSampling").PerformClick();
                Ui.Pump(() => false, 300);
                // Fields 1–16 of the last histogram line printed hold the bin counts, and field 18
                // holds the sampling period in seconds.
                string[] sent = session.DeviceLog.Last(line => line.StartsWith("histogram")).Split(' ');
                double period = float.Parse(sent[18], CultureInfo.InvariantCulture);
                Chart histogram = session.Control<Chart>("chart1");
                double sum = 0;
                for (int i = 0; i < 16; i++)
                {
                    double perSecond = histogram.Series[0].Points[i].YValues[0];
                    // Count per second is count / period, and count per ml divides that by the 5.5
                    // ml/s flow. For example, 110 counts over 0.5 s give 220 /s and 40 /ml. The
                    // Count/s label shows the sum of the 16 per-second values to one decimal.
                    Assert.Equal(ushort.Parse(sent[1 + i]) / period, perSecond, 9);
                    Assert.Equal(perSecond / 5.5, histogram.Series[1].Points[i].YValues[0], 9);
                    sum += perSecond;
                }
                Assert.Equal("Count/s = " + sum.ToString("F1"), session.Control<Label>("label_CountPerSec").Text);
            });
        }

        /// <summary>
        /// Text that does not parse falls back to 1000 ms, and 90000 is cut to the 60000 ms cap;
        /// the box is rewritten with the value the timer actually uses.
        /// </summary>
        [Theory]
        [InlineData("fast", "1000")]
        [InlineData("90000", "60000")]
        public void TheIntervalFallsBackTo1000msAndIsCappedAt60000ms(string typed, string used)
        {
            Session.Run("", session =>
            {
                session.StartSampling(DialogResult.No, typed);
                Assert.Equal(used, session.Control<TextBox>("textBox_Repeat").Text);
                Assert.Equal(int.Parse(used), session.Control<Timer>("timer_PICGetHist").Interval);
            });
        }

        [Fact]
        public void CancellingTheQuestionOrTheSaveDialogStartsNothing()
        {
            Session.Run("", session =>
            {
                session.StartSampling(DialogResult.Cancel);
                Assert.False(session.Sampling);
                // Yes opens the "Set output file" dialog, and answering it with Cancel also leaves
                // sampling off and the button text unchanged.
                Ui.Answer(form => form.Text == "Set output file", dialog => dialog.DialogResult = DialogResult.Cancel);
                session.StartSampling(DialogResult.Yes);
                Assert.False(session.Sampling);
                Assert.Equal("Start sampling", session.Control<Button>("button_StartSampling").Text);
            });
        }

        [Theory]
        [InlineData("", 2)]
        [InlineData("--mute 30 4", 3)]
        public void RecordingWritesTheHeaderAndARowPerHistogramReadAfterTheFirst(string standIn, int notWritten)
        {
            // A unique temporary path keeps runs apart; the file is deleted after the session
            // closes.
            string file = Path.Combine(Path.GetTempPath(), "opc3-" + Guid.NewGuid().ToString("N") + ".csv");
            Session.Run(standIn, session =>
            {
                Ui.Answer(form => form.Text == "Set output file", dialog =>
                {
                    // The dialog is filled in as a user would: the path goes into the editable
                    // file-name combo box, and the Save button, matched with its & mnemonic
                    // stripped, is clicked.
                    Descendants(dialog).OfType<ComboBox>().First(box => box.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                    Descendants(dialog).OfType<Button>().First(button => button.Text.Replace("&", "") == "Save").PerformClick();
                });
                session.StartSampling(DialogResult.Yes);
                Assert.True(session.Sampling);
                Assert.True(Ui.Pump(() => session.Histograms >= 5));
                session.Control<Button>("button_StartSampling").PerformClick();
                Ui.Pump(() => false, 300);
                int read = session.Histograms;

                string[] lines = File.ReadAllLines(file);
                Assert.StartsWith("Software ver: OPC-R1", lines[0]);
                Assert.Equal("Device SerNo,SN 000123", lines[1].TrimEnd());
                Assert.StartsWith("Bin low boundary (ADC o/p),87,115,", lines[7]);
                int data = Array.IndexOf(lines, "Data:");
                string[] columns = lines[data + 1].Split(',');
                Assert.Equal(new[] { "OADateTime", "Bin00" }, columns.Take(2));
                Assert.Equal("RollMean_PM10", columns.Last());
                string[] rows = lines.Skip(data + 2).ToArray();
                // With default options two fewer rows than readings are expected, and with --mute
                // 30 4 three fewer, so 7 readings give 5 or 4 rows. Every row must have as many
                // fields as the column line and a distinct timestamp.
                Assert.Equal(read - notWritten, rows.Length);
                Assert.All(rows, row => Assert.Equal(columns.Length, row.Split(',').Length));
                Assert.Equal(rows.Length, rows.Select(row => row.Split(',')[0]).Distinct().Count());
            });
            File.Delete(file);
        }

        [Fact]
        public void TheRollingMeanCoversShortPeriodOverIntervalReadings()
        {
            Session.Run("", session =>
            {
                // With ShortPeriod at 750 ms and the 250 ms interval, the rolling mean covers 750
                // / 250 = 3 readings, so PM_A_history holds 3 values and RollMean_PM1 is their
                // average to two decimals.
                session.Form.Set("ShortPeriod", TimeSpan.FromMilliseconds(750));
                session.StartSampling(DialogResult.No);
                Assert.True(Ui.Pump(() => session.Histograms >= 7));
                session.Control<Button>("button_StartSampling").PerformClick();
                var pmA = session.Form.Get<System.Collections.Generic.List<double>>("PM_A_history");
                Assert.Equal(3, pmA.Count);
                Assert.Equal(3, session.Form.Get<int>("NumOfHistShort"));
                Assert.Contains("RollMean_PM1 = " + pmA.Average().ToString("F2") + Environment.NewLine, session.Log.Text);
            });
        }

        [Fact]
        public void TheHistoryKeepsLongPeriodAndItsAxisSpansShortPeriodOrRunsPastTheNewestPoint()
        {
            Session.Run("", session =>
            {
                // LongPeriod bounds how far back the history keeps points, ShortPeriod sets the
                // axis width, and a zero Graph2UpdateInterval redraws the chart on every reading.
                session.Form.Set("LongPeriod", TimeSpan.FromMilliseconds(800));
                session.Form.Set("ShortPeriod", TimeSpan.FromSeconds(2));
                session.Form.Set("Graph2UpdateInterval", TimeSpan.Zero);
                session.StartSampling(DialogResult.No);
                Assert.True(Ui.Pump(() => session.Histograms >= 8));
                Chart history = session.Control<Chart>("chart2");
                Axis x = history.ChartAreas[0].AxisX;
                double first = history.Series[0].Points.First().XValue, last = history.Series[0].Points.Last().XValue;
                // OADate x values are in days, so the span is compared with 800 ms in days. At 250
                // ms per reading at most 5 points fit, and all series keep the same count.
                Assert.InRange(last - first, 0, TimeSpan.FromMilliseconds(800).TotalDays);
                Assert.InRange(history.Series[0].Points.Count, 1, 5);
                Assert.All(history.Series, series => Assert.Equal(history.Series[0].Points.Count, series.Points.Count));
                Assert.Equal(first, x.Minimum);
                Assert.Equal(first + TimeSpan.FromSeconds(2).TotalDays, x.Maximum, 9);

                session.Form.Set("ShortPeriod", TimeSpan.FromMilliseconds(300));
                int read = session.Histograms;
                Assert.True(Ui.Pump(() => session.Histograms >= read + 2));
                last = history.Series[0].Points.Last().XValue;
                // After ShortPeriod drops to 300 ms, the axis maximum is expected 5 minutes past
                // the newest point instead of ShortPeriod past the first.
                Assert.Equal(last + TimeSpan.FromMinutes(5).TotalDays, x.Maximum, 9);
            });
        }

        [Fact]
        public void TheChecksumIsTheModbusCrc()
        {
            // Null options start no process. The CRC routine is called directly on the nine ASCII
            // bytes of "123456789", whose Modbus CRC-16 check value is 0x4B37, with the length
            // passed as a byte.
            Session.Run(null, session =>
            {
                byte[] check = System.Text.Encoding.ASCII.GetBytes("123456789");
                Assert.Equal((ushort)0x4B37, session.Form.Call("Get_MODBUS_CRC", check, (byte)9));
            });
        }

        /// <summary>
        /// Yields every control under parent depth-first, each child before its own children, so
        /// controls nested inside the dialog's panels are found too.
        /// </summary>
        static System.Collections.Generic.IEnumerable<Control> Descendants(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandchild in Descendants(child)) yield return grandchild;
            }
        }
    }
}

/*
 * Checks the main form's display controls after connecting to COM7. A click on Start sampling with
 * Ctrl held reads only the PM values, and the radio buttons, y-maximum box, label key and chart
 * double-clicks switch charts, series, axis titles and bin labels. Handlers that need a key or
 * mouse event are invoked by name through reflection, with event arguments built in the test. Ctrl
 * is held on the X display so that Control.ModifierKeys reports it during the click.
 */
using System;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Xunit;

namespace OPC3.Tests
{
    public class DisplayTests
    {
        [Fact]
        public void CtrlClickOnStartSamplingReadsOnlyThePmValues()
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                // WithKeysHeld clicks only once Control.ModifierKeys reports Ctrl, so the form
                // sees the key as held during the click; Histograms staying at 0 shows that no
                // histogram was requested.
                session.WithKeysHeld("ctrl", Keys.Control, () => session.Control<Button>("button_StartSampling").PerformClick());
                Assert.False(session.Sampling);
                Assert.StartsWith("PM variables:", session.Log.Text);
                Assert.Matches(@"PM10 = \d+\.\d\d μg/m³", session.Log.Text);
                Assert.Equal(0, session.Histograms);
            });
        }

        [Fact]
        public void DisplayButtonsYMaxLabelKeyAndDoubleClickChangeTheCharts()
        {
            Session.Run("", session =>
            {
                session.Choose(Session.Port);
                Chart histogram = session.Control<Chart>("chart1"), history = session.Control<Chart>("chart2");

                // radioButton3 shows the history chart with only series 0 on, and radioButton4
                // switches it to series 1–3 in mass units; radioButton2 and radioButton1 return to
                // the histogram with series 1 (Count / ml) or series 0.
                session.Control<RadioButton>("radioButton3").PerformClick();
                Assert.True(history.Visible && !histogram.Visible);
                Assert.True(history.Series[0].Enabled && !history.Series[3].Enabled);
                session.Control<RadioButton>("radioButton4").PerformClick();
                Assert.True(!history.Series[0].Enabled && history.Series[1].Enabled && history.Series[2].Enabled && history.Series[3].Enabled);
                Assert.Equal("Particle mass concentration (µg/m³)", history.ChartAreas[0].AxisY.Title);
                session.Control<RadioButton>("radioButton2").PerformClick();
                Assert.True(histogram.Visible && !history.Visible);
                Assert.True(histogram.Series[1].Enabled && !histogram.Series[0].Enabled);
                Assert.Equal("Count / ml", histogram.ChartAreas[0].AxisY.Title);
                session.Control<RadioButton>("radioButton1").PerformClick();
                Assert.True(histogram.Series[0].Enabled && !histogram.Series[1].Enabled);

                TextBox yMax = session.Control<TextBox>("textBox_YAxis");
                yMax.Text = "50";
                // Setting Text raises no KeyDown, so an Enter press is delivered to the handler
                // directly to apply the value 50 to the axis maximum.
                session.Form.Call("textBox_YAxis_KeyDown", yMax, new KeyEventArgs(Keys.Enter));
                Assert.Equal(50, histogram.ChartAreas[0].AxisY.Maximum);

                // The 'l' key turns value labels on for both histogram series at once.
                session.Form.Call("chart1_KeyPress", histogram, new KeyPressEventArgs('l'));
                Assert.True(histogram.Series[0].IsValueShownAsLabel && histogram.Series[1].IsValueShownAsLabel);

                Axis x = histogram.ChartAreas[0].AxisX;
                // A double-click halfway up the chart leaves the μm labels alone. Each
                // double-click 5 pixels above the bottom edge toggles the x axis between ADC
                // boundaries (first label 87) and μm boundaries (first label 0.35).
                session.Form.Call("chart1_MouseDoubleClick", histogram, new MouseEventArgs(MouseButtons.Left, 2, 10, histogram.Height / 2, 0));
                Assert.Equal("0.35", x.CustomLabels[0].Text);
                session.Form.Call("chart1_MouseDoubleClick", histogram, new MouseEventArgs(MouseButtons.Left, 2, 10, histogram.Height - 5, 0));
                Assert.Equal("Size bin boundary (ADC o/p)", x.Title);
                Assert.Equal("87", x.CustomLabels[0].Text);
                session.Form.Call("chart1_MouseDoubleClick", histogram, new MouseEventArgs(MouseButtons.Left, 2, 10, histogram.Height - 5, 0));
                Assert.Equal("Size bin boundary (μm)", x.Title);
                Assert.Equal("0.35", x.CustomLabels[0].Text);
            });
        }
    }
}

/*
 * Builds the form. Once the designer controls exist, it sets default PM cutoff sizes and fills
 * both charts with placeholder points so they draw before any device data arrives. It also anchors
 * controls so the charts and the log box resize with the window; BinCount and these points are
 * replaced once a device connects.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace OPC3
{
    internal partial class OPCMainForm:Form
    {
        public OPCMainForm()
        {
            InitializeComponent();
            M_A = 4.5f;
            M_B = 5f;
            M_C = 6f;
            FirmwareVerNumeric[0] = 0;
            FirmwareVerNumeric[1] = 0;
            // Index 1 is the "750 kHz" item. This selection decides the SPI clock divider sent
            // when a COM port is chosen, and the port list is only rebuilt while an item is
            // selected.
            comboBox_ClkDiv.SelectedIndex = 1;
            // Ten bins until DoConnect switches to 16; the X axis maximum follows so the
            // placeholder bars fill the plot.
            BinCount = 10;
            chart1.ChartAreas[0].AxisX.Maximum = BinCount;
            chart1.ChartAreas[0].AxisY.TitleFont = new Font("Microsoft Sans Serif", 10f);
            for (byte i = 0; i <= (BinCount - 1); i++)
            {
                // Placeholder heights i+10 (10 to 19) stand in until GetHistogram clears and
                // refills both series.
                chart1.Series[0].Points.AddXY(i, (i + 10));
                chart1.Series[1].Points.AddXY(i, (i + 10));
            }
            TimeStamp = DateTime.Now;
            chart2.Series[0].Points.AddXY(TimeStamp, 0);
            chart2.Series[1].Points.AddXY(TimeStamp, 0);
            chart2.Series[2].Points.AddXY(TimeStamp, 0);
            chart2.Series[3].Points.AddXY(TimeStamp, 0);
            chart2.Series[0].Enabled = false;
            chart2.Series[1].Enabled = false;
            chart2.ChartAreas[0].AxisY.TitleFont = new Font("Microsoft Sans Serif", 10f);
            chart1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            chart2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            label_Ymax.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            textBox_YAxis.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            label_LannonixWebsite.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label_UH.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            textBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
            pictureBox1.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            comboBox_USBISS.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label_CountPerSec.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            label_ppml.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        }
    };
}

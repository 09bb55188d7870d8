/*
 * Drives a particle counter through the USB_ISS serial port, which is configured as an SPI bridge.
 * Each operation sends a command byte through SendSPICommandByte, then moves payload chunks
 * between PacketBufferGlobal and the raw frame buffer SerBuf, which every transfer shares.
 * Choosing a COM port configures the bridge and runs DoConnect to read the info strings and the
 * configuration. Start sampling arms timer_PICGetHist, whose ticks call GetHistogram to verify,
 * decode, chart and optionally log each histogram packet. Ctrl+R prints the configuration into
 * textBox1, and Ctrl+W parses it back to the device; a one-shot timer reopens the port after
 * device-change messages.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms.DataVisualization.Charting;

namespace OPC3
{
    internal partial class OPCMainForm:Form
    {
        /// <summary>
        /// Kind of link to the device. DoConnect sets None or USBISS from USBISS_found and only
        /// logs the result.
        /// </summary>
        enum TDeviceInterface
        {
            None,
            Serial,
            USBISS,
            VISA
        };

        TDeviceInterface DeviceInterfaceType = TDeviceInterface.None;

        /// <summary>
        /// Reentrancy guard for timer_PICGetHist_Tick: it is set at the start of a tick and cleared
        /// at its end. DoConnect and Start sampling also clear it, so each new session begins
        /// unblocked.
        /// </summary>
        bool EventBusy;
        /// <summary>
        /// Mirror of bit 0 of the power option byte (laser and peripheral power). DoPWR updates it
        /// after a successful write, and DoReadConfig and DoReadDACstatus update it from device
        /// data. GetHistogram only records history while it is true.
        /// </summary>
        bool PowerON = false;
        /// <summary>
        /// Mirror of bit 1 (fan power), kept by the same methods as PowerON. label_Fan_Click and
        /// label_Laser_Click rebuild the option byte from both flags, so toggling one keeps the
        /// other.
        /// </summary>
        bool FanPowerON = false;
        /// <summary>
        /// Laser DAC byte shown in numericUpDown_Laser. It is read from configuration offset 25 and
        /// written back by DoWriteDACVal when the user changes the control.
        /// </summary>
        byte LaserDACValue;
        byte FanDACValue;

        /// <summary>
        /// DoConnect sets this to OPC_R1 when the info string contains that text; any other value
        /// leaves the sampling controls hidden.
        /// </summary>
        TDevice DeviceType;
        /// <summary>
        /// CSV log opened by WriteFileHeader. It stays open across ticks and is closed on Stop, on
        /// the next recording or when the form closes; it is null until the first recording.
        /// </summary>
        StreamWriter writer;
        /// <summary>
        /// Up to 16 bins need 17 edges, so index BinCount is the upper edge of the last bin. Values
        /// are raw ADC units, read and written as little-endian 16-bit values.
        /// </summary>
        ushort[] BinBounds = new ushort[17];
        /// <summary>
        /// Bin midpoint diameters in µm, each the mean of two adjacent edges. GetHistogram compares
        /// each against M_A, M_B and M_C to choose which bins enter each PM sum.
        /// </summary>
        double[] CDiB = new double[17];
        /// <summary>
        /// Bin edges in µm as 17 floats, split across two transfers of 8 and 9 values.
        /// </summary>
        double[] BinBounds_um = new double[17];
        /// <summary>
        /// Volume in µm³ of a sphere with the bin's midpoint diameter; counts per ml are multiplied
        /// by it to form volume sums.
        /// </summary>
        double[] V1 = new double[16];
        /// <summary>
        /// Per-bin weights from the device, applied to each bin's volume contribution in the PM
        /// sums; 16 floats in two transfers of 8.
        /// </summary>
        double[] BinWeightings = new double[16];
        /// <summary>
        /// One CSV data row built by GetHistogram and written by the tick handler. Its column order
        /// must match the heading row from WriteFileHeader.
        /// </summary>
        string DataString;
        /// <summary>
        /// DoReadInfoStr appends to InfoString and SerialString rather than replacing them, so
        /// every caller sets them to an empty string first.
        /// </summary>
        string InfoString;
        string SerialString;
        /// <summary>
        /// GainScaleCoeff, SampleFlowRate and ToFtoSFRfactor come from the 27-byte configuration
        /// block; each histogram packet then overwrites SampleFlowRate.
        /// </summary>
        float GainScaleCoeff;
        float SampleFlowRate;
        byte BinWeightingIndex;
        byte ToFtoSFRfactor;
        /// <summary>
        /// Set false in OPCMainForm_Load; DoConnect only reveals controls while it is false.
        /// </summary>
        bool TestMode;
        /// <summary>
        /// Set true in OPCMainForm_Load. Display mode 4 shows the mass chart only while this is
        /// true; otherwise it falls back to counts per second.
        /// </summary>
        bool MrCalc;

        ushort AMSamplingIntervalCount;
        ushort AMIdleIntervalCount;
        ushort AMMaxDataArraysInFile;
        byte AMFanOnInIdle;
        byte AMLaserOnInIdle;
        byte OnlySavePMDataToSD;

        /// <summary>
        /// Raw byte. PrintConfigArrays shows it divided by 48 as µs, and DoWriteConfig multiplies
        /// typed µs by 48, so 0.50 µs is stored as 24.
        /// </summary>
        byte ValidationPeriod;
        /// <summary>
        /// Same 48-per-µs scale as ValidationPeriod but 16 bits wide: 20.00 µs is stored as 960.
        /// </summary>
        ushort MaxTOF;
        ushort ADC_offset;
        /// <summary>
        /// PM cutoff diameters in µm. The constructor's defaults of 4.5, 5 and 6 last until
        /// DoReadConfig loads the device values. They also appear in labels and CSV headings, so
        /// "PM" plus 4.5 prints PM4.5.
        /// </summary>
        float M_A;
        float M_B;
        float M_C;
        /// <summary>
        /// PM sums worked out on the PC from the bins whose midpoint does not exceed each cutoff.
        /// </summary>
        double PM_A;
        double PM_B;
        double PM_C;
        /// <summary>
        /// PM values reported by the device in the histogram packet or by DoReadPM. These, not PM_A
        /// to PM_C, feed the histories, chart2 and the CSV row.
        /// </summary>
        float PM_Ai;
        float PM_Bi;
        float PM_Ci;

        /// <summary>
        /// Rolling-mean window from settings. The history lists hold at most ShortPeriod /
        /// HistInterval entries: 600 s at a 1000 ms interval gives 600.
        /// </summary>
        TimeSpan ShortPeriod;
        /// <summary>
        /// Six hours; chart2 points older than this are pruned.
        /// </summary>
        TimeSpan LongPeriod;
        /// <summary>
        /// InitiateTimeVariables sets both from the timer interval; HistInterval sizes the rolling
        /// window.
        /// </summary>
        TimeSpan HistSamplingPeriod;
        TimeSpan HistInterval;
        /// <summary>
        /// Minimum gap between chart2 points, from settings. It throttles the history plot
        /// independently of the sampling interval.
        /// </summary>
        TimeSpan Graph2UpdateInterval;

        /// <summary>
        /// Time of the current tick. It is used for the elapsed-time line, for chart2 X values and,
        /// as an OLE Automation date, for the first CSV column.
        /// </summary>
        DateTime TimeStamp;
        /// <summary>
        /// Start of the current run; elapsed time is measured from here.
        /// </summary>
        DateTime StartTime;
        /// <summary>
        /// Time of the last chart2 point. InitiateTimeVariables sets it one interval before
        /// StartTime so that the first sample plots.
        /// </summary>
        DateTime PrevGraph2Update;
        /// <summary>
        /// Samples counted since start, capped at the rolling window size. A value of 1 marks the
        /// first sample, which seeds the PrevRollMean fields.
        /// </summary>
        int NumOfHistShort;
        /// <summary>
        /// Five parallel histories, each getting one entry per histogram read while PowerON. They
        /// are added to and trimmed together, so they always have equal length.
        /// </summary>
        List<double> CPS_history;
        List<double> Vpml_history;
        List<double> PM_A_history;
        List<double> PM_B_history;
        List<double> PM_C_history;
        /// <summary>
        /// Last rolling means: seeded with the first sample's values and replaced after each
        /// powered read.
        /// </summary>
        double PrevRollMean_PM_A;
        double PrevRollMean_PM_B;
        double PrevRollMean_PM_C;
        double PrevRollMean_CPS;
        double PrevRollMean_Vpml;
        /// <summary>
        /// Number of size bins: 10 before connecting, 16 after DoConnect. Many offsets into the
        /// histogram packet are computed from it.
        /// </summary>
        byte BinCount;
        /// <summary>
        /// Histogram packet length: 0 until DoConnect sets 64, which is two 32-byte transfers.
        /// </summary>
        byte DataArrayLength;
        /// <summary>
        /// Payload buffer shared by every transfer. Its last element holds the status byte left by
        /// SendSPICommandByte, which error messages print and compare with SPIBusy. Payloads never
        /// reach that index because SerBuf limits them to 63 bytes.
        /// </summary>
        byte[] PacketBufferGlobal = new byte[96];
        /// <summary>
        /// Raw serial frame. Byte 0 carries the header (USBISSasSPI for SPI transfers) and the
        /// payload starts at byte 1, so one transfer carries at most 63 bytes.
        /// </summary>
        byte[] SerBuf = new byte[64];
        /// <summary>
        /// Sample volume per histogram in ml, the flow rate times the sampling period: 5 ml/s over
        /// 1 s gives 5.
        /// </summary>
        double Num_of_ml;
        /// <summary>
        /// Current display mode, 0 to 4, recorded by the ChartDisplay methods.
        /// </summary>
        byte ChartDisplayNum;
        /// <summary>
        /// Version byte returned by the bridge when a port is chosen; 0 means none was found. The
        /// tick handler's recovery path expects this byte again in the version reply.
        /// </summary>
        byte USBISS_found = 0;
        /// <summary>
        /// Temp file shared by all running instances, with one line per opened port name; it is
        /// deleted when only one instance remains.
        /// </summary>
        string OPCUsedInterfaceFilename = Path.Combine(Path.GetTempPath(), "OPCUsedInterfaces.txt");
        /// <summary>
        /// List separator of the user's culture, used between all CSV columns. It is read after
        /// OPCMainForm_Load has restored the saved culture.
        /// </summary>
        string Delimiter;
        /// <summary>
        /// Set by GetHistogram on a checksum mismatch; the next tick then runs the recovery branch
        /// instead of reading.
        /// </summary>
        bool DatapacketError;
        /// <summary>
        /// Major version. It starts from the info string and is replaced by the numeric read when
        /// that succeeds.
        /// </summary>
        ushort FirmwareVer;
        /// <summary>
        /// [0] holds the major version and [1] the minor, from DoReadFirmwareVerNumeric.
        /// </summary>
        byte[] FirmwareVerNumeric = new byte[2];
        /// <summary>
        /// Raw 16-bit temperature and humidity readings from the histogram packet, converted in
        /// GetHistogram.
        /// </summary>
        ushort SHT31_T;
        ushort SHT31_RH;
        /// <summary>
        /// Milliseconds from settings that Start sampling sleeps before its discard read.
        /// </summary>
        ushort SettlingPeriod;
        /// <summary>
        /// True when the next histogram read must be discarded. It is set on Start sampling and
        /// after recovery, and cleared after the first tick's read; discarded reads are never
        /// logged.
        /// </summary>
        bool InitialHistogram;
        /// <summary>
        /// Header byte put in front of every SPI transfer frame; set in OPCMainForm_Load.
        /// </summary>
        byte USBISSasSPI;

        /// <summary>
        /// The current X axis title doubles as the label-mode flag: code compares it with these
        /// strings to know whether the labels show µm or ADC output.
        /// </summary>
        String Chart1Title_ADCop = "Size bin boundary (ADC o/p)";
        String Chart1Title_Size_um = "Size bin boundary (μm)";

        ///<summary>Broadcasts that a device has been added, removed or reconfigured.</summary>
        const int WM_DEVICECHANGE = 0x0219;

        ///////// FUNCTIONS TO COMMUNICATE THROUGH USB SERIAL PORTS
        /// <summary>Sends an SPI command byte to the PIC.</summary>
        /// <param name="SPICommandByte">Command byte.</param>
        /// <remarks>We expect a response of "0xf3" status code 1 byte; the command is retried up to 10 times.  The last response is kept at the end of PacketBufferGlobal.  Returns false if an error occurs.</remarks>
        private bool SendSPICommandByte(byte SPICommandByte)
        {
            bool Result = false;

            // Drains bytes already waiting, so a stale reply is not taken as this command's
            // acknowledge. BytesToRead can be 0, which reads nothing.
            USB_ISS.Read(SerBuf, 0, this.USB_ISS.BytesToRead); //Clear out any unwanted data left in input buffer
            byte RetryCount = 0;
            // Sends the header plus the command and reads a two-byte reply whose byte 1 must be
            // 0xf3. A failure sleeps about 1 ms and retries. The loop stops once RetryCount
            // reaches 10, so at most 10 attempts are made.
            do
            {
                SerBuf[0] = USBISSasSPI; //Master W/R
                SerBuf[1] = SPICommandByte; //Write Command Byte
                this.iss_transmit(2);
                // On a timeout iss_receive sets SerBuf[1] to 0x88, so a silent device counts as a
                // failed attempt rather than leaving an old 0xf3 in place.
                this.iss_receive(2);
                if (SerBuf[1] != 0xf3)
                {
                    Thread.Sleep(1);
                    RetryCount++;
                }
            } while (!(((SerBuf[1] == 0xf3) || ((RetryCount) > 9)))); //be consistent with repeat in PIC firmware and repeat time
            // Saves the final status byte (0xf3, 0x88 or whatever the device sent) in the last
            // slot, where callers' error messages and SPIBusy checks read it.
            PacketBufferGlobal[PacketBufferGlobal.Length - 1] = SerBuf[1];

            if (SerBuf[1] == 0xf3)
            {
                Result = true;
            }
            return Result;
        }

        /// <summary>Reads data bytes from the PIC.</summary>
        /// <param name="NumOfBytes">Number of bytes to read.</param>
        /// <remarks>Returns False if an error occurs.</remarks>
        private bool ReadPacketBufferBytes(byte NumOfBytes)
        {
            // Reads NumOfBytes payload bytes into PacketBufferGlobal[0..NumOfBytes-1]. It returns
            // false when the reply times out.
            bool Result = false;

            // Drains stale input first so the reply lines up with this request.
            USB_ISS.Read(SerBuf, 0, this.USB_ISS.BytesToRead); //Clear out any unwanted data left in input buffer
            SerBuf[0] = USBISSasSPI; //Master W/R
            //start of payload (just data values to write)
            for (byte i = 1; i <= NumOfBytes; i++)
            {
                // Filler bytes are clocked out so the device can shift its data back. The 1+N byte
                // reply is read, its byte 0 is dropped, and bytes 1..N are copied as the payload.
                SerBuf[i] = 0x01; //Write Data Byte0
            }
            this.iss_transmit((byte)(1 + NumOfBytes)); //header plus payload
            // Result only shows whether enough bytes arrived. The copy below runs either way, so
            // after a timeout PacketBufferGlobal[0] holds 0x88 and the rest holds whatever SerBuf
            // last contained.
            Result = this.iss_receive((byte)(1 + NumOfBytes)); //1+ for F3 non-requested data response
            //end of payload
            //copy payload to PacketBuffer
            for (byte i = 1; i <= NumOfBytes; i++)
            {
                // Shifts by one, so SerBuf[1] becomes PacketBufferGlobal[0]. NumOfBytes must stay
                // at or below 63 because SerBuf has 64 bytes.
                PacketBufferGlobal[i - 1] = SerBuf[i]; //Read Data Byte0
            }
            return Result;
        }

        /// <summary>Write data bytes to the PIC.</summary>
        /// <param name="NumOfBytes">Number of bytes to write.</param>
        /// <remarks>Returns False if an error occurs.</remarks>
        private bool WritePacketBufferBytes(byte NumOfBytes)
        {
            // Mirror of ReadPacketBufferBytes that sends PacketBufferGlobal[0..NumOfBytes-1]. It
            // also returns false when the reply times out.
            bool Result = false;

            // Same drain as in the read path.
            USB_ISS.Read(SerBuf, 0, this.USB_ISS.BytesToRead); //Clear out any unwanted data left in input buffer
            SerBuf[0] = USBISSasSPI; //Master W/R
            //start of payload (just data values to write)
            for (byte i = 1; i <= NumOfBytes; i++)
            {
                // The payload in PacketBufferGlobal[0..N-1] goes to SerBuf[1..N], behind the
                // header.
                SerBuf[i] = PacketBufferGlobal[i - 1]; //Write Data Byte0
            }
            this.iss_transmit((byte)(1 + NumOfBytes)); //header plus payload
            // The 1+N byte reply is read only to confirm that it arrived; its content is not used.
            Result = this.iss_receive((byte)(1 + NumOfBytes)); //1+ for F3 non-requested data response
            //end of payload
            return Result;
        }
        /// <summary>Update OPC control related graphical controls.</summary>
        /// <remarks>Uses 'LaserDACValue' for the laser value and 'PowerON'/'FanPowerON' for the laser and fan indicators.</remarks>
        private void UpdateDigiPotControls()
        {
            //laser value controls
            numericUpDown_Laser.ValueChanged -= numericUpDown_Laser_ValueChanged;
            // The handler is detached around this assignment. Otherwise setting Value would fire
            // numericUpDown_Laser_ValueChanged, which writes the DAC to the device and calls back
            // into this method.
            numericUpDown_Laser.Value = LaserDACValue;
            numericUpDown_Laser.ValueChanged += numericUpDown_Laser_ValueChanged;
            //Power on/off indicators
            if (FanPowerON)
            {
                // Lime means on and red means off; these labels also act as clickable toggles.
                label_Fan.BackColor = Color.Lime;
            }
            else
            {
                label_Fan.BackColor = Color.Red;
            }
            // Same colour rule for the laser label, driven by PowerON.
            if (PowerON)
            {
                label_Laser.BackColor = Color.Lime;
            }
            else
            {
                label_Laser.BackColor = Color.Red;
            }
        }
        /// <summary>
        /// The user changed the laser spinner: the decimal value (0 to 255, the control's range)
        /// becomes a byte written on channel 1.
        /// </summary>
        private void numericUpDown_Laser_ValueChanged(object sender, EventArgs e)
        {
            LaserDACValue = Convert.ToByte(this.numericUpDown_Laser.Value);
            DoWriteDACVal(1, LaserDACValue); //channel, value
            UpdateDigiPotControls();
        }
        /// <summary>
        /// Bit 0 of the option byte is the laser and bit 1 the fan. With the laser on, switching
        /// the fan off sends 1 and switching it on sends 3; with the laser off, these are 0 and 2.
        /// </summary>
        private void label_Fan_Click(object sender, EventArgs e)
        {
            //Fan toggle, preserves laser status
            if (FanPowerON)
            {
                DoPWR((byte)(0 + (PowerON ? 1 : 0))); //fan off
            }
            else
            {
                DoPWR((byte)(2 + (PowerON ? 1 : 0)));
            }
            // Runs even if DoPWR failed, in which case the indicators keep showing the unchanged
            // flags.
            UpdateDigiPotControls();
        }

        /// <summary>
        /// Mirror of label_Fan_Click for bit 0. With the fan on, laser off sends 2 and laser on
        /// sends 3; with the fan off, these are 0 and 1.
        /// </summary>
        private void label_Laser_Click(object sender, EventArgs e)
        {
            //Laser toggle, preserves fan status
            if (PowerON)
            {
                DoPWR((byte)(0 + ((FanPowerON ? 1 : 0) << 1))); //laser off
            }
            else
            {
                DoPWR((byte)(1 + ((FanPowerON ? 1 : 0) << 1)));
            }
            UpdateDigiPotControls();
        }
        /// <summary>
        /// Toggles sampling. When the timer is idle it asks about recording, resets the histories
        /// and starts the timer; when running it stops the timer and closes the log.
        /// </summary>
        private void button_StartSampling_Click(object sender, EventArgs e)
        {
            bool RecordToFile = false;
            // The label text is the connection flag; it reads "Connected" only after DoConnect
            // succeeded on the chosen port.
            if ((label_Connected.Text != "Connected"))
            {
                return;
            }
            //Control key reads the PM values only
            if (ModifierKeys == Keys.Control)
            {
                // Ctrl+click does a one-off PM read without starting or stopping the timer;
                // DoReadPM clears the log first.
                DoReadPM();
            }
            else
            {
                // The timer's state decides which way the button acts.
                if (!timer_PICGetHist.Enabled)
                {
                    //Yes/No/Cancel
                    DialogResult Result = MessageBox.Show("Record data to file?", "Record data", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
                    //Handle the result
                    if (Result == DialogResult.Yes)
                    {
                        // Choosing Yes and then cancelling the file dialog aborts the start, while
                        // No samples without a file.
                        if (saveFileDialog1.ShowDialog() == DialogResult.OK)
                        {
                            RecordToFile = true;
                        }
                        else
                        {
                            return; //probably more user inverntive to return to file-selection dialog each time the start sampling button is clicked
                        }
                    }
                    if (Result == DialogResult.Cancel)
                    {
                        return;
                    }
                    // The button turns green and becomes a Stop button. The interval box is locked
                    // while running because HistInterval is captured only once, at start.
                    button_StartSampling.BackColor = Color.LawnGreen;
                    button_StartSampling.Text = "Stop sampling";
                    textBox_Repeat.Enabled = false;
                    // Resets the white background in case a previous error changed it.
                    textBox1.BackColor = Color.White; //in case of previous datapacket error

                    // A new run starts with an empty history plot; the constructor's seed points
                    // are dropped as well.
                    chart2.Series[0].Points.Clear();
                    chart2.Series[1].Points.Clear();
                    chart2.Series[2].Points.Clear();
                    chart2.Series[3].Points.Clear();

                    // Blocks the UI thread for the settings period before the first read.
                    System.Threading.Thread.Sleep(SettlingPeriod);
                    // Clears the guard in case a previous run left it set.
                    EventBusy = false;
                    try
                    {
                        // Non-numeric text falls back to 1000 ms. So do 0 and negative numbers,
                        // because the Timer.Interval setter throws for values below 1.
                        timer_PICGetHist.Interval = Convert.ToInt32(textBox_Repeat.Text);
                    }
                    catch (Exception ex)
                    {
                        timer_PICGetHist.Interval = 1000;
                    }
                    // Upper limit of 60000 ms: entering 90000 runs at 60000, and the box is
                    // rewritten to show it.
                    if (timer_PICGetHist.Interval > 60000)
                    {
                        timer_PICGetHist.Interval = 60000;
                    }
                    textBox_Repeat.Text = timer_PICGetHist.Interval.ToString();

                    // Rolling means restart from the first sample of this run.
                    CPS_history.Clear();
                    Vpml_history.Clear();
                    PM_A_history.Clear();
                    PM_B_history.Clear();
                    PM_C_history.Clear();

                    // Must follow the interval parsing, because HistInterval and
                    // HistSamplingPeriod copy the final timer interval.
                    InitiateTimeVariables(false);
                    if (RecordToFile)
                    {
                        // The heading goes out before the discard read, so the file exists before
                        // any tick tries to write to it.
                        this.WriteFileHeader();
                    }
                    // Discard read: the device's accumulated histogram is read and dropped, so the
                    // next histogram covers only time after the start.
                    this.GetHistogram(true);
                    // The first tick also reads with ThrowAway. With a 1000 ms interval, the first
                    // logged row therefore comes from the second tick, about 2 s after the timer
                    // starts.
                    InitialHistogram = true; //1st data value new loop
                    timer_PICGetHist.Start();
                }
                else
                {
                    // Stop branch: the timer stops first, so no tick writes while the file is
                    // closing.
                    timer_PICGetHist.Stop();
                    button_StartSampling.BackColor = Color.Tomato;
                    button_StartSampling.Text = "Start sampling";
                    // checkBox_Save still reflects this run's choice at this point; a failure to
                    // flush or close is reported in the log.
                    if (checkBox_Save.Checked)
                    {
                        try
                        {
                            writer.Flush();
                            writer.Close();
                        }
                        catch (Exception ex)
                        {
                            this.textBox1.AppendText("Error writing to file");
                        }
                    }
                    textBox_Repeat.Enabled = true;
                }
                // Runs after both branches. On Start it shows whether this run records; on Stop
                // RecordToFile is still false, so the box clears. The user can't tick it because
                // AutoCheck is off, so it only reports state.
                checkBox_Save.Checked = RecordToFile;
            }
        }
        /// <summary>Sends several SPI commands to the PIC to retrieve histogram data.</summary>
        /// <param name="ThrowAway">Reads the histogram but discards the data (starts a new sampling period).</param>
        /// <remarks>Histogram datapacket comprises first 32 bytes and second 32 bytes with 'Checksum = MODBUS CRC (0x8005 poly LSB->MSB)'.  'CountPerSec' is calculated from the sum of all bin counts; 'PPM' sums the count per second over the selected bins.</remarks>
        private bool GetHistogram(bool ThrowAway = false)
        {
            bool Result = false;
            // Sized by DataArrayLength, which is 64 after DoConnect; the two 32-byte transfers
            // fill indexes 0..31 and 32..63.
            byte[] HistData = new byte[DataArrayLength];
            // Any failure before the payload logs the status byte and returns false.
            if (!SendSPICommandByte(__Global.SPIReadHist))
            {
                textBox1.AppendText("ERROR GetHistogram " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // First half; the bin counts start at offset 0.
            if (this.ReadPacketBufferBytes(32)) //1st data transfer
            {
                // With ThrowAway both halves are still transferred, so the whole packet is
                // consumed. Nothing is decoded or checked, and the method returns true.
                if (!ThrowAway)
                {
                    for (byte i = 0; i <= 31; i++)
                    {
                        HistData[i] = PacketBufferGlobal[i]; //0..31
                    }
                }
            }
            else
            {
                textBox1.AppendText("ERROR GetHistogram " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            if (this.ReadPacketBufferBytes(32)) //2nd data transfer
            {
                if (!ThrowAway)
                {
                    // i runs from 32 to 63 for a 64-byte packet, taking PacketBufferGlobal[0..31].
                    for (byte i = 32; i <= HistData.Length - 1; i++)
                    {
                        HistData[i] = PacketBufferGlobal[i - 32]; //32..63
                    }
                    // The last two bytes hold the CRC, least significant byte first; the CRC is
                    // recomputed over the 62 bytes before them.
                    ushort Checksum = BitConverter.ToUInt16(HistData, HistData.Length - 2);
                    ushort Checksum2 = Get_MODBUS_CRC(HistData, (byte)(HistData.Length - 2));
                    this.textBox1.AppendText("Checksum = " + Checksum.ToString() + ", Checksum2 = " + Checksum2.ToString() + Environment.NewLine);
                    // A mismatch leaves the charts untouched and sets DatapacketError, so the next
                    // tick runs recovery instead of another read.
                    if ((Checksum) != (Checksum2))
                    {
                        DatapacketError = true;
                        return Result;
                    }
                    // Both bar series are rebuilt from scratch for each packet, one point per bin.
                    chart1.Series[0].Points.Clear();
                    chart1.Series[1].Points.Clear();
                    uint BinSum = 0;
                    double CountPerSec = 0;
                    double PPM = 0;
                    double Vpml = 0;
                    double Veff = 0;
                    // Placeholder; the device's own period from the packet replaces it three lines
                    // below.
                    double SamplingPeriod = HistSamplingPeriod.TotalSeconds; //default 1 sec
                    // Packet layout with 16 bins: bytes 0-31 bin counts, 32-35 mean ToF bytes,
                    // 36-39 flow rate float, 40-41 temperature, 42-43 humidity, 44-47 sampling
                    // period float, 48-49 reject counters, 50-61 three PM floats, 62-63 CRC.
                    SHT31_T = BitConverter.ToUInt16(HistData, (BinCount * 2) + 8);
                    SHT31_RH = BitConverter.ToUInt16(HistData, (BinCount * 2) + 10);
                    SamplingPeriod = BitConverter.ToSingle(HistData, (BinCount * 2) + 12);
                    // Written as !(x >= limit), so NaN is caught as well as zero or negative
                    // values. Raising those to 1e-6 avoids a division by zero.
                    if (!(SamplingPeriod >= 0.000001)) { SamplingPeriod = 0.000001; }
                    double MeanToFHist1 = HistData[(BinCount * 2) + 0];
                    double MeanToFHist3 = HistData[(BinCount * 2) + 1];
                    double MeanToFHist5 = HistData[(BinCount * 2) + 2];
                    double MeanToFHist7 = HistData[(BinCount * 2) + 3];
                    // The raw mean time-of-flight bytes are divided by 3, for a 3 MHz count, to
                    // give µs: raw 45 becomes 15.00 µs.
                    MeanToFHist1 = MeanToFHist1 / 3; //3MHz
                    MeanToFHist3 = MeanToFHist3 / 3;
                    MeanToFHist5 = MeanToFHist5 / 3;
                    MeanToFHist7 = MeanToFHist7 / 3;
                    // The fixed offsets 48 and 49 are 32+16 and 32+17 in the layout above.
                    byte RejectGlitch = HistData[48];
                    byte RejectLongTOF = HistData[49];
                    // Each bin's raw count divided by the period gives counts per second: 12
                    // counts over 0.5 s plot as 24. BinSum keeps the raw total.
                    for (byte i = 0; i <= (BinCount - 1); i++)
                    {
                        ushort ValueToGraph = BitConverter.ToUInt16(HistData, (i << 1));
                        chart1.Series[0].Points.AddXY(i, ValueToGraph / SamplingPeriod);
                        BinSum += ValueToGraph;
                    }
                    // Flow rate in ml/s from the packet; NaN or values below 0.1 are clamped to
                    // 0.1 before dividing.
                    SampleFlowRate = BitConverter.ToSingle(HistData, (BinCount * 2) + 4);
                    if (!(SampleFlowRate >= 0.1)) { SampleFlowRate = 0.1f; }
                    // Counts per ml equal counts per second divided by ml per second: 24 per
                    // second at 4 ml/s gives 6 per ml.
                    for (byte i = 0; i <= (BinCount - 1); i++)
                    {
                        chart1.Series[1].Points.AddXY(i, chart1.Series[0].Points[i].YValues[0] / SampleFlowRate);
                    }
                    // Total over all bins, used only in the CSV row; the labels show the range sum
                    // PPM instead.
                    CountPerSec = BinSum / SamplingPeriod;
                    byte LowBin;
                    byte HighBin;
                    // The range textboxes are hidden, and DoConnect sets HighBin to 15, so by
                    // default all 16 bins enter the range sums. Bad text or text outside the byte
                    // range resets the box to the default.
                    try
                    {
                        LowBin = Convert.ToByte(textBox_LowBin.Text);
                    }
                    catch (Exception ex)
                    {
                        LowBin = 0;
                        textBox_LowBin.Text = LowBin.ToString();
                    }
                    try
                    {
                        HighBin = Convert.ToByte(textBox_HighBin.Text);
                    }
                    catch (Exception ex)
                    {
                        HighBin = (byte)(BinCount - 1);
                        textBox_HighBin.Text = HighBin.ToString();
                    }
                    // PPM sums counts per second, Veff counts per ml, and Vpml counts per ml times
                    // particle volume. If LowBin exceeds HighBin the loop doesn't run, and all
                    // three stay 0.
                    for (byte i = LowBin; i <= HighBin; i++)
                    {
                        PPM += chart1.Series[0].Points[i].YValues[0];
                        Veff += chart1.Series[1].Points[i].YValues[0];
                        Vpml += (chart1.Series[1].Points[i].YValues[0]) * (V1[i]);
                    }
                    // Reset because these fields keep their values between packets.
                    PM_A = 0;
                    PM_B = 0;
                    PM_C = 0;
                    //Potential for mismatch if data and calculation config variables don't align; eg data measured with PM10 config returns 0.000
                    for (byte i = 0; i <= (BinCount - 1); i++)
                    {
                        // A bin enters a sum when its midpoint is not above the cutoff, and a NaN
                        // midpoint also passes. With cutoffs 4.5, 5 and 6, a bin with midpoint 3.0
                        // enters all three sums, and one at 5.5 only PM_C.
                        if (!(CDiB[i] > M_A)) { PM_A += ((chart1.Series[1].Points[i].YValues[0]) * (V1[i]) * (BinWeightings[i])); }
                        if (!(CDiB[i] > M_B)) { PM_B += ((chart1.Series[1].Points[i].YValues[0]) * (V1[i]) * (BinWeightings[i])); }
                        if (!(CDiB[i] > M_C)) { PM_C += ((chart1.Series[1].Points[i].YValues[0]) * (V1[i]) * (BinWeightings[i])); }
                    }
                    // The device's own PM values, at offsets 50, 54 and 58 for 16 bins.
                    PM_Ai = BitConverter.ToSingle(HistData, (BinCount * 2) + 18);
                    PM_Bi = BitConverter.ToSingle(HistData, (BinCount * 2) + 22);
                    PM_Ci = BitConverter.ToSingle(HistData, (BinCount * 2) + 26);

                    // Caps the count at the window size: ShortPeriod 600 s and an interval of 1 s
                    // give at most 600. If the interval exceeds the window the division gives 0,
                    // which is raised to 1.
                    NumOfHistShort += 1;
                    if (((NumOfHistShort) * (HistInterval.Ticks)) > (ShortPeriod.Ticks)) { NumOfHistShort = (int)((ShortPeriod.Ticks) / (HistInterval.Ticks)); }
                    if (NumOfHistShort == 0) { NumOfHistShort = 1; }
                    // On the first sample the rolling means are seeded with the current values.
                    if (NumOfHistShort == 1)
                    {
                        PrevRollMean_CPS = PPM;
                        PrevRollMean_Vpml = Vpml;
                        PrevRollMean_PM_A = PM_Ai;
                        PrevRollMean_PM_B = PM_Bi;
                        PrevRollMean_PM_C = PM_Ci;
                    }
                    double RollMean_PM_A = 0;
                    double RollMean_PM_B = 0;
                    double RollMean_PM_C = 0;
                    // Histories, rolling means and chart2 only advance while the laser is powered;
                    // otherwise the RollMean values reported below stay 0.
                    if (PowerON)
                    {
                        //1s sampling time, 10minute duration means 600 values in list
                        CPS_history.Add(PPM);
                        Vpml_history.Add(Vpml);
                        PM_A_history.Add(PM_Ai);
                        PM_B_history.Add(PM_Bi);
                        PM_C_history.Add(PM_Ci);
                        // Keeps at most ShortPeriod / HistInterval entries by dropping the oldest.
                        // Since one entry is added per call, one removal is enough.
                        if ((CPS_history.Count) > ((ShortPeriod.Ticks) / (HistInterval.Ticks)))
                        {
                            CPS_history.RemoveAt(0);
                            Vpml_history.RemoveAt(0);
                            PM_A_history.RemoveAt(0);
                            PM_B_history.RemoveAt(0);
                            PM_C_history.RemoveAt(0);
                        }
                        // The average is taken over a list that just received an entry, so the
                        // list is never empty here.
                        double RollMean_CPS = CPS_history.Average();
                        double RollMean_Vpml = Vpml_history.Average();
                        RollMean_PM_A = PM_A_history.Average();
                        RollMean_PM_B = PM_B_history.Average();
                        RollMean_PM_C = PM_C_history.Average();
                        PrevRollMean_CPS = RollMean_CPS;
                        PrevRollMean_Vpml = RollMean_Vpml;
                        PrevRollMean_PM_A = RollMean_PM_A;
                        PrevRollMean_PM_B = RollMean_PM_B;
                        PrevRollMean_PM_C = RollMean_PM_C;
                        // Chart2 gets a point only once Graph2UpdateInterval has passed since the
                        // last one. PrevGraph2Update was set one interval before StartTime, so the
                        // first powered sample plots.
                        if ((TimeStamp - PrevGraph2Update) > (Graph2UpdateInterval))
                        {
                            // Series order: 0 is counts per second, 1 (PM10 legend) gets PM_C, 2
                            // (PM2.5) gets PM_B and 3 (PM1) gets PM_A. The legend texts are fixed
                            // in the designer, while the cutoffs come from the device.
                            chart2.Series[0].Points.AddXY(TimeStamp, RollMean_CPS); //"ChartArea1"
                            chart2.Series[1].Points.AddXY(TimeStamp, RollMean_PM_C);
                            chart2.Series[2].Points.AddXY(TimeStamp, RollMean_PM_B);
                            chart2.Series[3].Points.AddXY(TimeStamp, RollMean_PM_A);
                            chart2.ChartAreas[0].RecalculateAxesScale();
                            //clear irrelevant entries
                            while (true)
                            {
                                // Drops points older than LongPeriod from all four series
                                // together. The loop always ends, because the point just added has
                                // an XValue equal to TimeStamp, which is inside the window.
                                if ((chart2.Series[0].Points.First().XValue) >= ((TimeStamp - LongPeriod).ToOADate()))
                                {
                                    break;
                                }
                                chart2.Series[0].Points.RemoveAt(0);
                                chart2.Series[1].Points.RemoveAt(0);
                                chart2.Series[2].Points.RemoveAt(0);
                                chart2.Series[3].Points.RemoveAt(0);
                            }
                            // X values are OLE dates in days, hence TotalDays. Until the data
                            // spans ShortPeriod, the axis shows a fixed window starting at the
                            // oldest point; after that it extends 5 minutes past the newest. With
                            // 600 s and 3 minutes of data, the axis covers 10 minutes.
                            chart2.ChartAreas[0].AxisX.Minimum = chart2.Series[0].Points.First().XValue;
                            if (!(((chart2.Series[0].Points.Last().XValue - chart2.Series[0].Points.First().XValue)) >= (ShortPeriod.TotalDays)))
                            {
                                chart2.ChartAreas[0].AxisX.Maximum = chart2.ChartAreas[0].AxisX.Minimum + ShortPeriod.TotalDays;
                            }
                            else
                            {
                                chart2.ChartAreas[0].AxisX.Maximum = chart2.Series[0].Points.Last().XValue + (TimeSpan.FromMinutes(5).TotalDays);
                            }
                            // Marks this update for the throttle.
                            PrevGraph2Update = TimeStamp;
                        }
                    }
                    // Mean ToF values are padded to at least 5 characters, so 5.00 shows as 05.00.
                    label_MeanTOF.Text = "MToFBin1 = " + MeanToFHist1.ToString("F2").PadLeft(5, '0') + " us" + "\n" + "MToFBin3 = " + MeanToFHist3.ToString("F2").PadLeft(5, '0') + " us" + "\n" + "MToFBin5 = " + MeanToFHist5.ToString("F2").PadLeft(5, '0') + " us" + "\n" + "MToFBin7 = " + MeanToFHist7.ToString("F2").PadLeft(5, '0') + " us";
                    // The labels show the selected-range sums, not CountPerSec.
                    label_CountPerSec.Text = "Count/s = " + PPM.ToString("F1");
                    label_ppml.Text = "Count/ml = " + Veff.ToString("F2");
                    // Row columns in order: OLE date, 16 bin counts per second, four mean ToF
                    // values, total count per second, sampling period, flow rate, two reject
                    // counts, temperature, humidity, three device PM values and three rolling
                    // means. WriteFileHeader writes the matching heading, so change both together.
                    DataString = TimeStamp.ToOADate().ToString() + Delimiter;
                    for (byte i = 0; i <= (BinCount - 1); i++)
                    {
                        DataString = DataString + chart1.Series[0].Points[i].YValues[0].ToString("F3") + Delimiter;
                    }
                    DataString = DataString + MeanToFHist1.ToString("F2") + Delimiter + MeanToFHist3.ToString("F2") + Delimiter + MeanToFHist5.ToString("F2") + Delimiter + MeanToFHist7.ToString("F2") + Delimiter + CountPerSec.ToString("F3");
                    textBox1.AppendText("Histogram sampling period = " + SamplingPeriod.ToString("F4") + " s" + Environment.NewLine);
                    DataString = DataString + Delimiter + SamplingPeriod.ToString("F3");
                    textBox1.AppendText("SFR = " + SampleFlowRate.ToString("F2") + " ml/s" + Environment.NewLine);
                    DataString = DataString + Delimiter + SampleFlowRate.ToString("F2");
                    textBox1.AppendText("#RejectGlitch = " + RejectGlitch.ToString() + Environment.NewLine);
                    textBox1.AppendText("#RejectLongTOF = " + RejectLongTOF.ToString() + Environment.NewLine);
                    DataString = DataString + Delimiter + RejectGlitch.ToString() + Delimiter + RejectLongTOF.ToString();
                    //temp calc
                    double Temperature = (-45 + (175 * ((double)(SHT31_T) / 65535))); //Celsius see datasheet
                    // Linear conversions from the raw 16-bit values: temperature raw 26214 gives
                    // -45 + 175 × 0.4 = 25.0 °C, and humidity raw 32768 gives about 50.0 %.
                    double RelativeHumidity = 100 * ((double)(SHT31_RH) / 65535); //%RH see datasheet
                    textBox1.AppendText("SHT31 Temperature = " + Temperature.ToString("F1") + " C" + Environment.NewLine);
                    textBox1.AppendText("SHT31 Relative Humidity = " + RelativeHumidity.ToString("F1") + " %" + Environment.NewLine);
                    DataString = DataString + Delimiter + Temperature.ToString("F1") + Delimiter + RelativeHumidity.ToString("F1");
                    textBox1.AppendText("PM" + (M_A).ToString() + " = " + PM_Ai.ToString("F2") + " μg/m³" + Environment.NewLine);
                    textBox1.AppendText("PM" + (M_B).ToString() + " = " + PM_Bi.ToString("F2") + " μg/m³" + Environment.NewLine);
                    textBox1.AppendText("PM" + (M_C).ToString() + " = " + PM_Ci.ToString("F2") + " μg/m³" + Environment.NewLine);
                    textBox1.AppendText("RollMean_PM" + (M_A).ToString() + " = " + RollMean_PM_A.ToString("F2") + Environment.NewLine);
                    textBox1.AppendText("RollMean_PM" + (M_B).ToString() + " = " + RollMean_PM_B.ToString("F2") + Environment.NewLine);
                    textBox1.AppendText("RollMean_PM" + (M_C).ToString() + " = " + RollMean_PM_C.ToString("F2") + Environment.NewLine);
                    DataString = DataString + Delimiter + PM_Ai.ToString("F2") + Delimiter + PM_Bi.ToString("F2") + Delimiter + PM_Ci.ToString("F2") + Delimiter + RollMean_PM_A.ToString("F2") + Delimiter + RollMean_PM_B.ToString("F2") + Delimiter + RollMean_PM_C.ToString("F2");
                }
                // True both for a discard read and for a fully decoded packet.
                Result = true;
            }
            else
            {
                // The second transfer timed out. Both serial buffers are discarded so the next
                // command starts clean, and the message shows payload bytes 1 and 2 plus the
                // status byte.
                this.USB_ISS.DiscardOutBuffer();
                this.USB_ISS.DiscardInBuffer();
                textBox1.AppendText("ERROR GetHistogram " + PacketBufferGlobal[1].ToString() + " " + PacketBufferGlobal[2].ToString() + " " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine); //unexpected data so don't write to textbox1_text
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Retrieves a status string from the PIC containing firmware and other info.</summary>
        /// <param name="SPI_command">'0x3f': DevInfoStr,'0x10': SerialString </param>
        /// <remarks>This string returned isn't null '0' terminated but has spaces instead.  Printing to the text box should include a 'Trim' to remove trailing characters when '0's are returned. Returns false if an error occurs.</remarks>
        private bool DoReadInfoStr(byte SPI_command)
        {
            bool Result = false;
            // Errors log the status byte, with an extra line for SPIBusy; the command methods
            // below follow the same pattern.
            if (!SendSPICommandByte(SPI_command))
            {
                textBox1.AppendText("ERROR ReadInfoStr " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // 60 payload bytes, each taken as one character whose code point is the byte value.
            if (this.ReadPacketBufferBytes(60))
            {
                // Only these two commands store text; any other command reads the 60 bytes and
                // drops them.
                if (SPI_command == __Global.SPIReadInfoStr)
                {
                    for (byte i = 0; i <= 59; i++)
                    {
                        // Appends, so the caller must clear InfoString first.
                        InfoString += new String((char)PacketBufferGlobal[i], 1);
                    }
                }
                if (SPI_command == __Global.SPIReadSerialStr)
                {
                    for (byte i = 0; i <= 59; i++)
                    {
                        SerialString += new String((char)PacketBufferGlobal[i], 1);
                    }
                }
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR ReadInfoStr " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }

        /// <summary>Retrieves the status of the DAC settings.</summary>
        private bool DoReadDACstatus()
        {
            bool Result = false;
            if (!SendSPICommandByte(__Global.SPIReadDACstatus))
            {
                textBox1.AppendText("ERROR ReadDACstatus " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // Four bytes: [0] nonzero means power on, [2] is the fan DAC and [3] the laser DAC;
            // [1] is skipped.
            if (this.ReadPacketBufferBytes(4))
            {
                PowerON= Convert.ToBoolean(PacketBufferGlobal[0]);
                FanDACValue = PacketBufferGlobal[2];
                LaserDACValue = PacketBufferGlobal[3];
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR ReadDACstatus " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Retrieves the 2byte numeric firmware version value from the PIC.  </summary>
        /// <remarks> Returns false if an error occurs.</remarks>
        private bool DoReadFirmwareVerNumeric()
        {
            bool Result = false;
            if (!SendSPICommandByte(__Global.SPIReadFirmwareVerN))
            {
                textBox1.AppendText("ERROR ReadFirmwareVerN " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // Two payload bytes, major then minor.
            if (this.ReadPacketBufferBytes(2))
            {
                FirmwareVerNumeric[0] = PacketBufferGlobal[0]; //Major version number
                FirmwareVerNumeric[1] = PacketBufferGlobal[1]; //Minor version number
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR ReadFirmwareVerN " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Writes a digital potentiometer value to the PIC.</summary>
        /// <param name="Channel">'0': Fan, '1': Laser.</param>
        /// <param name="DACVal">The hardware byte value (0 to 255) used by the digital potentiometer.</param>
        /// <remarks>Returns false if an error occurs.</remarks>
        private bool DoWriteDACVal(byte Channel, byte DACVal)
        {
            bool Result = false;
            if (!SendSPICommandByte(__Global.SPIWriteDAC))
            {
                textBox1.AppendText("ERROR WriteDACVal " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            //only the laser value is sent; the channel is not used
            PacketBufferGlobal[0] = DACVal;
            // One payload byte follows the command.
            if (this.WritePacketBufferBytes(1))
            {
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR WriteDACVal " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Sets laser and power status.</summary>
        /// <param name="OptionByte">'bit0': PowerON, 'bit1': FanPowerON.</param>
        /// <remarks>Returns false if an error occurs.</remarks>
        private bool DoPWR(byte OptionByte=0)
        {
            bool Result = false;
            if (!SendSPICommandByte(__Global.SPIShutdown))
            {
                textBox1.AppendText("ERROR PWR " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            //PowerON = bit0 (Peripheral Power and laser)
            //FanON = bit1
            PacketBufferGlobal[0] = OptionByte;
            // The flags change only after the write succeeds, so on failure PowerON and FanPowerON
            // keep their previous values.
            if (this.WritePacketBufferBytes(1))
            {
                // Option 3 switches both on, 2 only the fan, 1 only the laser and 0 neither.
                if ((OptionByte&1) == 1)
                {
                    PowerON = true;
                }
                else
                {
                    PowerON = false;
                }
                if ((OptionByte&2) == 2)
                {
                    FanPowerON = true;
                }
                else
                {
                    FanPowerON = false;
                }
                this.UpdateDigiPotControls(); //updates the laser/fan buttons/LEDs
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR PWR " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Config variables in the PIC are saved in non-volatile memory.</summary>
        /// <remarks>Returns false if an error occurs.</remarks>
        private bool DoSaveConfigInNVR()
        {
            bool Result = false;
            if (!SendSPICommandByte(__Global.SPISaveConfigInNVR))
            {
                textBox1.AppendText("ERROR SaveConfigInNVR " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // A fixed five-byte sequence follows the command and is sent exactly as written here.
            PacketBufferGlobal[0] = 63;
            PacketBufferGlobal[1] = 60;
            PacketBufferGlobal[2] = 63;
            PacketBufferGlobal[3] = 60;
            PacketBufferGlobal[4] = 67;
            if (this.WritePacketBufferBytes(5))
            {
                // Success is judged by the reply arriving; the reply's content isn't checked.
                textBox1.AppendText("Write OK" + Environment.NewLine);
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR SaveConfigInNVR " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>The PIC can be reset or put into bootloade mode.</summary>
        private bool DoReset(byte SPI_command)
        {
            // Sends only the command byte, with no payload. The same path serves SPIReset and
            // SPIEnableBootloader from the keyboard shortcuts.
            if (this.SendSPICommandByte(SPI_command))
            {
                textBox1.AppendText("Write OK" + Environment.NewLine);
                return true;
            }
            else
            {
                textBox1.AppendText("ERROR " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return false;
            }
        }
        /// <summary>Sends several SPI commands to the PIC to retrieve NVR data and initalise the graph.</summary>
        /// <param name="Initial">Not used.</param>
        /// <remarks>Redraws the chart axis labels, keeping the current axis title.</remarks>
        private bool DoReadConfig(bool Initial = true)
        {
            bool Result = false;
            // Six transfers follow one command and are read in this order: ADC edges, µm edges
            // 0-7, µm edges 8-16, weightings 0-7, weightings 8-15, then a 27-byte scalar block. A
            // failure returns at once, leaving the arrays read so far updated.
            if (!SendSPICommandByte(__Global.SPIReadConfig)) //bin boundaries ADC
            {
                textBox1.AppendText("ERROR ReadConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // (BinCount+1)*2 bytes, which is 34 for 16 bins; each edge is a little-endian 16-bit
            // value.
            if (this.ReadPacketBufferBytes((byte)((BinCount + 1) * 2))) //BinCount+1=17=max.
            {
                for (byte i = 0; i <= BinCount; i++)
                {
                    BinBounds[i] = BitConverter.ToUInt16(PacketBufferGlobal, 2 * i);
                }
            }
            else
            {
                textBox1.AppendText("ERROR ReadConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            if (this.ReadPacketBufferBytes(32))
            {
                for (byte i = 0; i <= 7; i++)
                {
                    // Eight floats of 4 bytes each, little-endian.
                    BinBounds_um[i] = (BitConverter.ToSingle(PacketBufferGlobal, 4 * i));
                    //[0 to 7] 
                }
            }
            else
            {
                textBox1.AppendText("ERROR ReadConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            if (this.ReadPacketBufferBytes(36))
            {
                for (byte i = 0; i <= 8; i++)
                {
                    // 36 bytes, which is 9 floats, fill indexes 8..16.
                    BinBounds_um[i + 8] = (BitConverter.ToSingle(PacketBufferGlobal, 4 * i));
                    //[8 to 16] 
                }
                for (byte i = 0; i <= (BinCount - 1); i++)
                {
                    // Midpoint of each bin's edges: edges of 0.35 and 0.46 µm give 0.405.
                    CDiB[i] = (BinBounds_um[i] + BinBounds_um[i + 1]) / 2;
                }
                for (byte i = 0; i <= (BinCount - 1); i++)
                {
                    // Sphere volume (4/3)π(d/2)³: d = 1 µm gives about 0.524 µm³.
                    V1[i] = (4 * Math.PI * Math.Pow((CDiB[i] / 2), 3)) / 3;
                }
            }
            else
            {
                textBox1.AppendText("ERROR ReadConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            if (this.ReadPacketBufferBytes(32)) //BinWeightings (float)
            {
                for (byte i = 0; i <= 7; i++)
                {
                    // First 8 of the 16 weights.
                    BinWeightings[i] = BitConverter.ToSingle(PacketBufferGlobal, 4 * i);
                    //(0 to 7)
                }
            }
            else
            {
                textBox1.AppendText("ERROR ReadConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            if (this.ReadPacketBufferBytes(32))
            {
                for (byte i = 0; i <= 7; i++)
                {
                    // Weights 8..15.
                    BinWeightings[i + 8] = BitConverter.ToSingle(PacketBufferGlobal, 4 * i);
                    //(8 to 15)
                }
            }
            else
            {
                textBox1.AppendText("ERROR ReadConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // Scalar block offsets: 0 gain coefficient, 4 flow rate, 8 ToF factor byte, 9/13/17
            // cutoffs M_A to M_C, 21 validation period, 22 power bits, 23-24 MaxTOF, 25 laser DAC,
            // 26 bin weighting index. BitConverter reads the floats at odd offsets without any
            // alignment requirement.
            if (this.ReadPacketBufferBytes(27))
            {
                GainScaleCoeff = BitConverter.ToSingle(PacketBufferGlobal, 0);
                SampleFlowRate = BitConverter.ToSingle(PacketBufferGlobal, 4);
                ToFtoSFRfactor = PacketBufferGlobal[8];
                M_A = BitConverter.ToSingle(PacketBufferGlobal, 9);
                M_B = BitConverter.ToSingle(PacketBufferGlobal, 13);
                M_C = BitConverter.ToSingle(PacketBufferGlobal, 17);
                ValidationPeriod = PacketBufferGlobal[21];
                // Bit 0 is laser and peripheral power and bit 1 the fan, matching DoPWR's option
                // byte.
                PowerON = ((PacketBufferGlobal[22]&1)==1);
                FanPowerON = (((PacketBufferGlobal[22]&2)==2));
                MaxTOF = BitConverter.ToUInt16(PacketBufferGlobal, 23);
                LaserDACValue = PacketBufferGlobal[25];
                BinWeightingIndex = PacketBufferGlobal[26];
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR ReadConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            if (Result)
            {
                // Passes whether the labels currently show µm, so the mode stays the same while
                // the label texts pick up the newly read edges.
                SetChart1XAxisLabels((this.chart1.ChartAreas[0].AxisX.Title == Chart1Title_Size_um)); //normalises axis title
            }
            return Result;
        }
        /// <summary>Sends SPI command to the PIC to retrieve PM1, PM2pt5, PM10 values</summary>
        /// <remarks>Returns false if an error occurs.</remarks>
        private bool DoReadPM()
        {
            bool Result = false;
            if (!SendSPICommandByte(__Global.SPIReadPM))
            {
                textBox1.AppendText("ERROR ReadPM " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // 14 bytes are read; the three floats occupy bytes 0-11, and bytes 12-13 are not
            // decoded here.
            if (this.ReadPacketBufferBytes(14))
            {
                PM_Ai = BitConverter.ToSingle(PacketBufferGlobal, 0); //as Single
                PM_Bi = BitConverter.ToSingle(PacketBufferGlobal, 4); //as single
                PM_Ci = BitConverter.ToSingle(PacketBufferGlobal, 8); //as single
                // The log is cleared so that only the PM values show.
                textBox1.Clear();
                textBox1.AppendText("PM variables:" + Environment.NewLine);
                textBox1.AppendText("PM" + (M_A).ToString() + " = " + PM_Ai.ToString("F2") + " μg/m³" + Environment.NewLine);
                textBox1.AppendText("PM" + (M_B).ToString() + " = " + PM_Bi.ToString("F2") + " μg/m³" + Environment.NewLine);
                textBox1.AppendText("PM" + (M_C).ToString() + " = " + PM_Ci.ToString("F2") + " μg/m³" + Environment.NewLine);
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR ReadPM " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Sends several SPI commands to the PIC to write NVR data and send to the PIC.</summary>
        /// <remarks>Values are taken from the 'textBox1' lines when they are in the format printed by PrintConfigArrays(); otherwise the current values are written.  Returns false if an error occurs.</remarks>
        private bool DoWriteConfig()
        {
            bool Result = false;
            if (!SendSPICommandByte(__Global.SPIWriteConfig))
            {
                textBox1.AppendText("ERROR WriteConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            // FinalIndex is shared by every section below: each heading search overwrites it with
            // the line after the heading it finds.
            int FinalIndex = 0;
            bool BinBoundsOK = false;
            // Each section looks in textBox1 for its heading from __Global. If the heading is
            // found, the values come from the lines after it; otherwise the current field values
            // are sent unchanged. PrintConfigArrays writes the same headings, followed by values
            // in this order.
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    //"Bin boundaries ADC op"
                    if (textBox1.Lines[i].Contains(__Global.HeadingBB))
                    {
                        BinBoundsOK = true;
                        FinalIndex = i + 1; //used again for others below
                        break;
                    }
                }
            }
            ushort WriteValue;
            byte[] WriteArray = new byte[2];
            // 17 edges for 16 bins. A line that isn't a number from 0 to 65535 throws out of this
            // method after the command byte has been sent, and the Ctrl+W handler logs the
            // exception message.
            for (byte i = 0; i <= BinCount; i++)
            {
                if (BinBoundsOK)
                {
                    WriteValue = Convert.ToUInt16(textBox1.Lines[FinalIndex + i]);
                }
                else
                {
                    WriteValue = BinBounds[i];
                }
                WriteArray = BitConverter.GetBytes(WriteValue);
                PacketBufferGlobal[2 * i] = WriteArray[0];
                PacketBufferGlobal[(2 * i) + 1] = WriteArray[1];
            }
            // Five data transfers follow one command: ADC edges, µm edges in groups of 8 and 9,
            // weightings in two groups of 8, then a 20-byte scalar block.
            if (!(WritePacketBufferBytes((byte)((BinCount + 1) * 2))))
            {
                textBox1.AppendText("ERROR WriteBinBoundaries " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            //Bin boundaries in microns
            bool BinBoundsInMicronsOK = false;
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingBB_um))
                    {
                        BinBoundsInMicronsOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            float WriteFloat;
            // µm edges 0..7 come from the 8 lines after the heading, and edges 8..16 from the next
            // 9.
            for (byte i = 0; i <= 7; i++)
            {
                if (BinBoundsInMicronsOK)
                {
                    WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex + i]);
                }
                else
                {
                    WriteFloat = (float)(BinBounds_um[i]);
                }
                WriteArray = BitConverter.GetBytes(WriteFloat);
                PacketBufferGlobal[4 * i] = WriteArray[0];
                PacketBufferGlobal[(4 * i) + 1] = WriteArray[1];
                PacketBufferGlobal[(4 * i) + 2] = WriteArray[2];
                PacketBufferGlobal[(4 * i) + 3] = WriteArray[3];
            }
            if (!(WritePacketBufferBytes(32)))
            {
                textBox1.AppendText("ERROR WriteBinBounds_um " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            for (byte i = 0; i <= 8; i++)
            {
                if (BinBoundsInMicronsOK)
                {
                    // Starting at FinalIndex+8 continues the same list of 17 lines.
                    WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex + i + 8]);
                }
                else
                {
                    WriteFloat = (float)(BinBounds_um[i + 8]);
                }
                WriteArray = BitConverter.GetBytes(WriteFloat);
                PacketBufferGlobal[4 * i] = WriteArray[0];
                PacketBufferGlobal[(4 * i) + 1] = WriteArray[1];
                PacketBufferGlobal[(4 * i) + 2] = WriteArray[2];
                PacketBufferGlobal[(4 * i) + 3] = WriteArray[3];
            }
            if (!(WritePacketBufferBytes(36)))
            {
                textBox1.AppendText("ERROR WriteBinBounds_um " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            //bin weightings
            bool WeightingsOK = false;
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingBW))
                    {
                        WeightingsOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            for (byte i = 0; i <= 7; i++)
            {
                if (WeightingsOK)
                {
                    // 16 weight lines follow the heading, 8 per transfer.
                    WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex + i]);
                }
                else
                {
                    WriteFloat = (float)(BinWeightings[i]);
                }
                WriteArray = BitConverter.GetBytes(WriteFloat);
                PacketBufferGlobal[4 * i] = WriteArray[0];
                PacketBufferGlobal[(4 * i) + 1] = WriteArray[1];
                PacketBufferGlobal[(4 * i) + 2] = WriteArray[2];
                PacketBufferGlobal[(4 * i) + 3] = WriteArray[3];
            }
            if (!(WritePacketBufferBytes(32)))
            {
                textBox1.AppendText("ERROR WriteBinWeightings " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            for (byte i = 0; i <= 7; i++)
            {
                if (WeightingsOK)
                {
                    WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex + i + 8]);
                }
                else
                {
                    WriteFloat = (float)(BinWeightings[i + 8]);
                }
                WriteArray = BitConverter.GetBytes(WriteFloat);
                PacketBufferGlobal[4 * i] = WriteArray[0];
                PacketBufferGlobal[(4 * i) + 1] = WriteArray[1];
                PacketBufferGlobal[(4 * i) + 2] = WriteArray[2];
                PacketBufferGlobal[(4 * i) + 3] = WriteArray[3];
            }
            if (!(WritePacketBufferBytes(32)))
            {
                textBox1.AppendText("ERROR WriteBinWeightings " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            //Gain scaling coefficient
            bool GainScaleCoeffOK = false;
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingGSC))
                    {
                        GainScaleCoeffOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            // Scalar block: bytes 0-3 gain coefficient, 4-15 cutoffs M_A to M_C, 16 ToF factor, 17
            // validation period, 18-19 MaxTOF, 20 bytes in all. Flow rate, power bits, laser DAC
            // and weighting index are not part of this block.
            if (GainScaleCoeffOK)
            {
                // A single value on the line after the gain heading.
                WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex]);
            }
            else
            {
                WriteFloat = GainScaleCoeff;
            }
            WriteArray = BitConverter.GetBytes(WriteFloat);
            PacketBufferGlobal[0] = WriteArray[0];
            PacketBufferGlobal[1] = WriteArray[1];
            PacketBufferGlobal[2] = WriteArray[2];
            PacketBufferGlobal[3] = WriteArray[3];
            //PM values (A, B, C)
            bool PMvaluesOK = false;
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingPMValues))
                    {
                        PMvaluesOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            // The cutoffs are the three lines after the PM heading, in A, B, C order.
            if (PMvaluesOK)
            {
                WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex]);
            }
            else
            {
                WriteFloat = M_A;
            }
            WriteArray = BitConverter.GetBytes(WriteFloat);
            PacketBufferGlobal[4] = WriteArray[0];
            PacketBufferGlobal[5] = WriteArray[1];
            PacketBufferGlobal[6] = WriteArray[2];
            PacketBufferGlobal[7] = WriteArray[3];
            if (PMvaluesOK)
            {
                WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex + 1]);
            }
            else
            {
                WriteFloat = M_B;
            }
            WriteArray = BitConverter.GetBytes(WriteFloat);
            PacketBufferGlobal[8] = WriteArray[0];
            PacketBufferGlobal[9] = WriteArray[1];
            PacketBufferGlobal[10] = WriteArray[2];
            PacketBufferGlobal[11] = WriteArray[3];
            if (PMvaluesOK)
            {
                WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex + 2]);
            }
            else
            {
                WriteFloat = M_C;
            }
            WriteArray = BitConverter.GetBytes(WriteFloat);
            PacketBufferGlobal[12] = WriteArray[0];
            PacketBufferGlobal[13] = WriteArray[1];
            PacketBufferGlobal[14] = WriteArray[2];
            PacketBufferGlobal[15] = WriteArray[3];
            //ToF to SFR factor
            bool ToFtoSFRfactorOK = false;
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingToFtoSFRfactor))
                    {
                        ToFtoSFRfactorOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            if (ToFtoSFRfactorOK)
            {
                // A whole number from 0 to 255; any other text throws.
                PacketBufferGlobal[16] = Convert.ToByte(textBox1.Lines[FinalIndex]);
            }
            else
            {
                PacketBufferGlobal[16] = ToFtoSFRfactor;
            }
            //Particle validation period (us)
            bool PartValidationPeriodOK = false;
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingValidationPeriod))
                    {
                        PartValidationPeriodOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            if (PartValidationPeriodOK)
            {
                // Typed µs times 48, rounded to a byte: 0.50 becomes 24. Values above about 5.3 µs
                // exceed 255 and throw.
                WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex]);
                PacketBufferGlobal[17] = Convert.ToByte((WriteFloat) * (48));
            }
            else
            {
                PacketBufferGlobal[17] = ValidationPeriod;
            }
            //Maximum TOF (us)
            bool MaxTOFOK = false;
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingMaxTOF))
                    {
                        MaxTOFOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            ushort WriteUShort;
            byte[] WriteBytes = new byte[2];
            if (MaxTOFOK)
            {
                WriteFloat = Convert.ToSingle(textBox1.Lines[FinalIndex]);
                // Same ×48 scale into 16 bits: 20.00 µs becomes 960.
                WriteUShort = Convert.ToUInt16((WriteFloat) * (48));
            }
            else
            {
                WriteUShort = MaxTOF;
            }
            WriteBytes = BitConverter.GetBytes(WriteUShort);
            PacketBufferGlobal[18] = WriteBytes[0];
            PacketBufferGlobal[19] = WriteBytes[1];
            // One 20-byte transfer sends the block built in bytes 0-19.
            if (WritePacketBufferBytes(20))
            {
                textBox1.AppendText("Write OK" + Environment.NewLine);
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR WriteOtherConfig " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Sends SPI command to the PIC to write the bin weighting index.</summary>
        /// <remarks>Returns false if an error occurs.</remarks>
        private bool DoWriteBinWeightingIndex()
        {
            bool Result = false;
            int FinalIndex = 0;

            if (!this.SendSPICommandByte(__Global.SPIWriteBinWeightingIndex))
            {
                textBox1.AppendText("ERROR WriteBinWeightingIndex " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            //Preset bin weighting
            bool PresetBinWeightingOK = false;
            // Looks for the preset-index heading in textBox1. If found, the value is the next
            // line; otherwise the current BinWeightingIndex is sent again.
            if (textBox1.Lines.Count() > 0)
            {
                for (int i = 0; i <= (textBox1.Lines.Count() - 1); i++)
                {
                    if (textBox1.Lines[i].Contains(__Global.HeadingPresetBinWeightingIndex))
                    {
                        PresetBinWeightingOK = true;
                        FinalIndex = i + 1;
                        break;
                    }
                }
            }
            if (PresetBinWeightingOK)
            {
                // Text that isn't 0 to 255 throws after the command byte has been sent, and the
                // Ctrl+Shift+W handler logs it.
                PacketBufferGlobal[0] = Convert.ToByte(textBox1.Lines[FinalIndex]);
            }
            else
            {
                PacketBufferGlobal[0] = BinWeightingIndex;
            }
            if (this.WritePacketBufferBytes(1))
            {
                textBox1.AppendText("Write OK" + Environment.NewLine);
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR WriteBinWeightingIndex " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }
        /// <summary>Sends SPI command to the PIC to write the 60byte string that is the users device serial number.</summary>
        /// <remarks>Returns false if an error occurs.</remarks>
        private bool DoWriteSerNo()
        {
            bool Result = false;
            string strTemp;

            // Command first; the Ctrl+Shift+G prompt warns that this can only be done once.
            if (!SendSPICommandByte(__Global.SPIWriteSerialStr))
            {
                textBox1.AppendText("ERROR WriteSerNo " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            //only the first line of the textbox is used for the Serial Number of the device; an
            //empty textbox gives an empty first line
            strTemp = textBox1.Lines.FirstOrDefault() ?? "";
            // Always 60 bytes: "AB" sends A, B and 58 spaces, and text beyond 60 characters is cut
            // off. Each char is cast to a byte, keeping only its low 8 bits.
            for (byte i = 0; i <= 59; i++)
            {
                if (strTemp.Length > i)
                {
                    PacketBufferGlobal[i] = (byte)(strTemp[i]);
                }
                else
                {
                    PacketBufferGlobal[i] = 32; //pad right with ' '
                }
            }
            if (WritePacketBufferBytes(60))
            {
                textBox1.AppendText("Write OK" + Environment.NewLine);
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR WriteSerNo " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }

        private void button_CheckStatus_Click(object sender, EventArgs e)
        {
            DoCheckStatus();
        }
        private bool DoCheckStatus()
        {
            bool Result = false;
            if (SendSPICommandByte(__Global.SPICheckStatus))
            {
                // Compares the status byte left by SendSPICommandByte with SPISampling; any other
                // value shows Unknown.
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPISampling)
                {
                    label_SlaveStatus.Text = "Status: Sampling";
                }
                else
                {
                    label_SlaveStatus.Text = "Status: Unknown";
                }
                Result = true;
            }
            else
            {
                textBox1.AppendText("ERROR CheckStatus " + PacketBufferGlobal[PacketBufferGlobal.Length - 1].ToString() + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Result;
            }
            return Result;
        }

        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // Past 10000 characters the whole log is cleared, including any configuration text
            // being edited. Clear fires this handler again, and the count becomes 0.
            if (textBox1.Text.Length > 10000)
            {
                textBox1.Clear();
            }
            label_CharCount.Text = this.textBox1.Text.Length.ToString();
        }

        private void OPCMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The default button is No, and answering No cancels the close.
            DialogResult Result = MessageBox.Show("Are you sure you want to close the program?", "Close program", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
            if (Result == DialogResult.Yes)
            {
                if ((label_Connected.Text == "Connected"))
                {
                    try
                    {
                        // Option 0 turns the laser and fan off. Errors, such as a lost port, are
                        // ignored, so they can't block closing.
                        DoPWR(0); //switch off laser and DAC chips
                    }
                    catch (Exception ex)
                    {
                    }
                }
                try
                {
                    // writer is null if nothing was recorded; the resulting exception is
                    // swallowed.
                    writer.Flush();
                    writer.Close();
                }
                catch (Exception ex)
                {
                }
                // Persists the application settings.
                OPC3.Properties.Settings MySettings = new OPC3.Properties.Settings();
                MySettings.Save();

                // The count includes this process, so 1 means no other instance is running and the
                // file is deleted; otherwise only this instance's port line is removed.
                if (this.GetNoOfOPCProcessesRunning() == 1)
                {
                    System.IO.File.Delete(this.OPCUsedInterfaceFilename);
                }
                else
                {
                    this.OPCUsedInterfaceFileRemoveText(comboBox_USBISS.Text);
                }
            }
            else
            {
                e.Cancel = true;
            }
        }
        private void OPCMainForm_Load(object sender, EventArgs e)
        {
            // Saves the current culture and switches to en-GB for the setup below. The saved
            // culture is restored at the end, so Delimiter reflects the user's culture.
            System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-GB");
            // Logs the product name and version.
            textBox1.AppendText(Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName + " " + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion + Environment.NewLine);
            //try to find other processes already running to give alert
            byte NoOfOPCProcessesRunning = this.GetNoOfOPCProcessesRunning();
            // If other instances are found, only their count is logged. If alone, any interface
            // file left by an earlier run is deleted; File.Delete does nothing when the file is
            // absent.
            if (NoOfOPCProcessesRunning > 1)
            {
                textBox1.AppendText((NoOfOPCProcessesRunning - 1) + " OPC processes already running" + Environment.NewLine);
            }
            else
            {
                //Delete any files that may have been left opened by system crash/hang or admin forced exit
                System.IO.File.Delete(this.OPCUsedInterfaceFilename);
            }

            OPC3.Properties.Settings MySettings = new OPC3.Properties.Settings();
            this.Text = "OPC " + MySettings.ProgTitle;
            // Milliseconds slept before sampling starts.
            SettlingPeriod = MySettings.SettlingPeriodMs; //eg 5000
            DeviceType = TDevice.None;
            // Header byte for SPI transfers through the bridge.
            USBISSasSPI = 0x61;
            TestMode = false;
            MrCalc = true;
            // Alternate skin: the layout and logo change, and setting the offset button's Tag to 1
            // enables its Ctrl+O toggle.
            if ((MySettings.Skin == "UH"))
            {
                textBox1.Top = 76;
                textBox1.Height = 377;
                pictureBox1.Height = 55;
                pictureBox1.BackColor = SystemColors.Control;
                pictureBox1.Image = Properties.Resources.UHnewMagenta_logo;
                label_LannonixWebsite.Hide();
                label_UH.Hide();
                button_offset1byte.Tag = 1;
            }
            //
            PrevRollMean_CPS = 0;
            PrevRollMean_Vpml = 0;
            PrevRollMean_PM_A = 0;
            PrevRollMean_PM_B = 0;
            PrevRollMean_PM_C = 0;

            // The rolling-mean window and the history-plot throttle come from settings in seconds;
            // the kept history span is fixed at 6 hours.
            ShortPeriod = TimeSpan.FromSeconds(MySettings.RollMeanPeriodSecs);
            LongPeriod = TimeSpan.FromHours(6);
            Graph2UpdateInterval = TimeSpan.FromSeconds(MySettings.HistoryGraphUpdateInterval);
            FirmwareVer = 0;
            // The lists are created here, so GetHistogram and Start sampling depend on Load having
            // run.
            CPS_history = new List<double>();
            Vpml_history = new List<double>();
            PM_A_history = new List<double>();
            PM_B_history = new List<double>();
            PM_C_history = new List<double>();
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
            // Read after the culture is restored: a comma for English cultures, a semicolon for
            // many others.
            Delimiter = System.Threading.Thread.CurrentThread.CurrentCulture.TextInfo.ListSeparator;
            // The charts stay hidden until DoConnect selects a display.
            ChangeChartDisplay(0); //stop display
            // The first port check runs one interval after load.
            timer_USBConnChk.Start();
        }
        private void timer_PICGetHist_Tick(object sender, EventArgs e)
        {
            //'event' can be reentrant. Do a reentrancy test
            //So that the user can return to focus to main form within event timeframe to press stop trigger
            if (EventBusy) { return; }
            // Set before any work, and cleared at the end of every path.
            EventBusy = true;
            TimeStamp = DateTime.Now;
            // Replaces the whole log on each tick, so only the current tick's messages remain
            // visible.
            textBox1.Text = "Time elapsed (d, hh:mm:ss) = " + this.TimeSpanToStringDHHMMSS(TimeStamp.Subtract(StartTime)) + Environment.NewLine;
            // Recovery after a checksum error: stop the timer, flush the port, and poll the bridge
            // version until it answers as it did at connect time.
            if (DatapacketError)
            {
                textBox1.AppendText("Datapacket error" + Environment.NewLine);
                textBox1.AppendText("Stopping Sampling" + Environment.NewLine);
                timer_PICGetHist.Stop();
                System.Threading.Thread.Sleep(10);
                try
                {
                    //clear any possible residual commands to the USB_ISS's USART hardware buffer.
                    this.USB_ISS.DiscardOutBuffer();
                    this.USB_ISS.DiscardInBuffer();
                    byte RetryCount = 0;
                    // The first query reads 3 bytes and the retries read 4; each attempt logs the
                    // retry count and the first three reply bytes.
                    this.GetISSversion(false);
                    textBox1.AppendText(RetryCount.ToString() + " " + SerBuf[0].ToString() + " " + SerBuf[1].ToString() + " " + SerBuf[2].ToString() + Environment.NewLine);
                    // The expected reply is 0x07, then the version byte stored in USBISS_found,
                    // then 0x92. At most 100 retries are made, 10 ms apart.
                    while (!((((SerBuf[0]) == (0x07)) && ((SerBuf[1]) == (USBISS_found))) && ((SerBuf[2]) == (0x92))) && (RetryCount < 100)) //request version //expects a reply of 7,4,146
                    {
                        this.GetISSversion(true);
                        RetryCount += 1;
                        textBox1.AppendText(RetryCount.ToString() + " " + SerBuf[0].ToString() + " " + SerBuf[1].ToString() + " " + SerBuf[2].ToString() + Environment.NewLine);
                        System.Threading.Thread.Sleep(10);
                    }
                    // If the bridge answered: wait 5 s, switch the laser and fan on (option 3),
                    // and restart the timer. If not, the session is marked not connected and stays
                    // stopped.
                    if ((RetryCount) < 100)
                    {
                        System.Threading.Thread.Sleep(5000);
                        DoPWR(3);
                        timer_PICGetHist.Start();
                    }
                    else
                    {
                        button_StartSampling.BackColor = Color.Tomato;
                        button_StartSampling.Text = "Start sampling";
                        label_Connected.Text = "Not connected";
                    }
                }
                catch (Exception ex)
                {
                    timer_PICGetHist.Stop();
                    textBox1.AppendText("Error communicating with USB-ISS" + Environment.NewLine);
                    button_StartSampling.BackColor = Color.Tomato;
                    button_StartSampling.Text = "Start sampling";
                    label_Connected.Text = "Not connected";
                }
                // The next read is discarded, so data spanning the outage is not logged.
                DatapacketError = false;
                InitialHistogram = true; //new loop to avoid throw away data from being outside minimal sampling period = time incorrectly overwritten.
            }
            else
            {
                try
                {
                    // GetHistogram returns true for a discard read too, which is why
                    // InitialHistogram is also tested before writing.
                    bool HistogramRead = this.GetHistogram(InitialHistogram);
                    if (checkBox_Save.Checked && HistogramRead && !(DatapacketError) && !(InitialHistogram))
                    {
                        try
                        {
                            // Flushing every row keeps the file complete up to the last tick if
                            // the program stops unexpectedly.
                            writer.WriteLine(DataString);
                            writer.Flush();
                        }
                        catch (Exception ex)
                        {
                            this.textBox1.AppendText("Error writing to file");
                        }
                    }
                    InitialHistogram = false;
                }
                catch (Exception ex2)
                {
                    // Any exception from the read, such as a closed port, ends sampling and marks
                    // the session disconnected.
                    timer_PICGetHist.Stop();
                    DatapacketError = false;
                    InitialHistogram = true;
                    textBox1.AppendText("Error communicating with USB-ISS" + Environment.NewLine);
                    button_StartSampling.BackColor = Color.Tomato;
                    button_StartSampling.Text = "Start sampling";
                    label_Connected.Text = "Not connected";
                }
            }
            EventBusy = false;
        }
        private void textBox_YAxis_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter applies the typed Y maximum; Convert.ToUInt16 limits it to 0..65535.
            if ((e.KeyCode == Keys.Enter))
            {
                this.chart1.ChartAreas[0].AxisY.Maximum = Convert.ToUInt16(textBox_YAxis.Text);
            }
        }
        private void chart1_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Pressing l while the chart has focus toggles value labels; series 1 copies series 0
            // so both modes match.
            if (e.KeyChar == 'l')
            {
                chart1.Series[0].IsValueShownAsLabel = !(chart1.Series[0].IsValueShownAsLabel);
                chart1.Series[1].IsValueShownAsLabel = chart1.Series[0].IsValueShownAsLabel;
            }
        }
        /// <summary>Serial port send.</summary>
        /// <param name="write_bytes">Number of bytes to write from SerBuf().</param>
        /// <remarks>Writes from global var SerBuf; nothing is written while bytes are still waiting to be sent.</remarks>
        private void iss_transmit(byte write_bytes)
        {
            try
            {
                // Writes only when the output buffer is empty. Otherwise, or on an exception,
                // nothing is sent, and the following iss_receive times out with 0x88.
                if (USB_ISS.BytesToWrite == 0)
                {
                    USB_ISS.Write(SerBuf, 0, write_bytes);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>Serial port receive.</summary>
        /// <param name="read_bytes">Number of bytes to expect into SerBuf().</param>
        /// <remarks>Reads to global var SerBuf.  Times out after about 100ms and then sets SerBuf[1] to NACK.  Returns false if an error occurs.</remarks>
        private bool iss_receive(byte read_bytes)
        {
            bool Result = false;
            ushort LoopTO = 0;
            const ushort SERIAL_RX_TIMEOUT = 100; //ms
            try
            {
                // Polls about every 1 ms until read_bytes are waiting, for at most 100 iterations;
                // Sleep granularity can make the real wait longer than 100 ms.
                while ((USB_ISS.BytesToRead < read_bytes) && (LoopTO < SERIAL_RX_TIMEOUT))
                {
                    Thread.Sleep(1);
                    LoopTO += 1;
                }
                // Reads exactly read_bytes; any extra bytes stay for the next drain.
                if (LoopTO < SERIAL_RX_TIMEOUT)
                {
                    USB_ISS.Read(SerBuf, 0, read_bytes);
                    Result = true;
                }
                else
                {
                    // On a timeout, partial input is discarded one byte at a time and the NACK
                    // marker 0x88 goes into SerBuf[1], the byte SendSPICommandByte checks.
                    while (USB_ISS.BytesToRead > 0)
                    {
                        USB_ISS.Read(SerBuf, 0, 1);
                    }
                    SerBuf[1] = 0x88; //Set PIC to NACK
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as a closed port, produce the same marker and a false result.
                SerBuf[1] = 0x88; //Set PIC to NACK
            }
            return Result;
        }

        /// <summary>
        /// Busy-waits on the CPU for the given seconds, counted in Stopwatch ticks: 0.5 s at
        /// 10,000,000 ticks per second is 5,000,000 ticks.
        /// </summary>
        private void Delay_s(double DelayInSecs)
        {
            System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
            long Execution_Time_ticks = (long)(DelayInSecs * Stopwatch.Frequency);
            stopwatch.Start();
            while (stopwatch.ElapsedTicks < Execution_Time_ticks)
            {
            }
            stopwatch.Stop();
        }
        /// <summary>
        /// Identifies the device and prepares the charts and controls. It returns false, without
        /// touching the charts, if the info string lacks "Firmware".
        /// </summary>
        private bool DoConnect()
        {
            bool Connected = false;
            EventBusy = false;
            // A non-zero version byte from port selection marks the bridge as found.
            if (USBISS_found != 0x00)
            {
                DeviceInterfaceType = TDeviceInterface.USBISS;
            }
            else
            {
                DeviceInterfaceType = TDeviceInterface.None;
            }
            textBox1.AppendText("Device interface = " + this.DeviceInterfaceType.ToString() + Environment.NewLine);
            DeviceType = TDevice.None;
            // DoReadInfoStr appends, so both strings are cleared before reading.
            InfoString = "";
            this.DoReadInfoStr(__Global.SPIReadInfoStr);
            // The presence of "Firmware" in the info string is the connection test.
            if ((InfoString.Contains("Firmware")))
            {
                textBox1.AppendText("Device Info String = " + InfoString + Environment.NewLine);
                if ((InfoString.Contains("OPC-R1")))
                {
                    DeviceType = TDevice.OPC_R1;
                }
                // The version from the info string is a fallback. It is replaced by the numeric
                // major version when that read succeeds, and by 0 when it fails.
                this.FirmwareVer = this.ExtractFirmwareVerFromInfoStr(InfoString);
                if (DoReadFirmwareVerNumeric())
                {
                    FirmwareVer = FirmwareVerNumeric[0];
                }
                else
                {
                    FirmwareVer = 0;
                }
                SerialString = "";
                // A failed serial-string read leaves SerialString empty, but the device still
                // counts as connected.
                this.DoReadInfoStr(__Global.SPIReadSerialStr);
                textBox1.AppendText("Device SerNo = " + SerialString + Environment.NewLine);
                Connected = true;
            }
            else
            {
                textBox1.AppendText("InfoStr not found" + Environment.NewLine);
                if (PacketBufferGlobal[PacketBufferGlobal.Length - 1] == __Global.SPIBusy)
                {
                    textBox1.AppendText("SPI busy." + Environment.NewLine);
                }
                return Connected;
            }
            textBox1.AppendText("Device type set to " + this.DeviceType.ToString() + Environment.NewLine);
            textBox1.AppendText("Firmware version = " + FirmwareVer + Environment.NewLine);

            // Fixed at 16 from here on; the chart axis, the packet offsets and the config
            // transfers all depend on it.
            BinCount = 16;

            this.chart1.ChartAreas[0].AxisX.Maximum = BinCount;
            // Custom label 16 gets "max". If DoReadConfig succeeds, its label refresh overwrites
            // labels 0..16 with the edge values.
            this.chart1.ChartAreas[0].AxisX.CustomLabels[BinCount].Text = "max";
            chart1.Series[0].Points.Clear();
            chart1.Series[1].Points.Clear();
            // Placeholder bars of 10..25 until the first real packet arrives.
            for (byte i = 0; i <= (BinCount - 1); i++)
            {
                chart1.Series[0].Points.AddXY(i, (i + 10));
                chart1.Series[1].Points.AddXY(i, (i + 10));
            }
            // The default range covers bins 0..15.
            textBox_HighBin.Text = (BinCount - 1).ToString();
            // 
            DataArrayLength = (64); //cover all Histogram data command packet
            //
            if (DoReadConfig(true))
            {
                // Shows the laser value and the power colours read from the configuration.
                this.UpdateDigiPotControls(); //settings; fan,laserpower, laser dac 
            }
            //
            if ((TestMode == false))
            {
                // Only an OPC_R1 device gets the sampling controls, the display radios and the
                // count-per-second chart.
                switch ((DeviceType))
                {
                    case TDevice.OPC_R1:
                        button_CheckStatus.Hide();
                        button_StartSampling.Show();
                        textBox_Repeat.Show();
                        checkBox_Save.Show();
                        button_ReadSerNo.Hide();
                        label_SendGet.Hide();
                        ChangeChartDisplay(1);
                        label_CharCount.Hide();
                        textBox_LowBin.Hide();
                        textBox_HighBin.Hide();
                        radioButton1.Show();
                        radioButton2.Show();
                        radioButton3.Show();
                        radioButton4.Show();
                        radioButton1.Checked = true;
                        label_Fan.Show();
                        label_Laser.Show();
                        numericUpDown_Laser.Show();
                        break;
                    default:
                        //don't unhide the buttons and textboxes

                        break;
                }
                // Each caption follows the visibility of the control it labels.
                label_Ymax.Visible = textBox_YAxis.Visible;
                label_Repeat.Visible = textBox_Repeat.Visible;
                label_SlaveStatus.Visible = button_CheckStatus.Visible;
            }
            // Keeps the Y max box in front of the charts, which share its screen area.
            textBox_YAxis.BringToFront();
            return Connected;
        }
        /// <summary>
        /// Resets run timing; it must be called after the timer interval is final.
        /// </summary>
        private void InitiateTimeVariables(bool SequenceMode = false)
        {
            StartTime = DateTime.Now;
            // One interval before start, so the first sample passes the chart2 throttle.
            PrevGraph2Update = StartTime - Graph2UpdateInterval;
            NumOfHistShort = 0;
            if (SequenceMode)
            {
                HistInterval = TimeSpan.FromSeconds(1);
                HistSamplingPeriod = TimeSpan.FromSeconds(1); //just for parameter value; sequence logging not tested
            }
            else
            {
                // The interval in ms becomes both the spacing and the assumed sampling period:
                // 1000 ms gives 1 s.
                HistInterval = TimeSpan.FromMilliseconds(timer_PICGetHist.Interval);
                HistSamplingPeriod = HistInterval;
            }
            // Sample volume: 5 ml/s over 1 s gives 5 ml.
            Num_of_ml = SampleFlowRate * HistSamplingPeriod.TotalSeconds;
        }
        private void chart2_DoubleClick(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Form-level shortcuts; KeyPreview lets the form see keys before focused controls do.
        /// Modifiers are compared exactly, so Ctrl+Shift+B does not also trigger the Ctrl+B branch.
        /// </summary>
        private void OPCMainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+O toggles the offset button only when its Tag is 1, which the alternate skin
            // sets.
            if (((e.KeyCode == Keys.O)) && ((ModifierKeys == Keys.Control)) && button_offset1byte.Tag.ToString() == "1")
            {
                button_offset1byte.Visible = !(button_offset1byte.Visible);
            }
            // Ctrl+B enters bootloader mode and Ctrl+Shift+B resets; both ask first, with No as
            // the default.
            if ((e.KeyCode == Keys.B))
            {
                if ((ModifierKeys == Keys.Control))
                {
                    DialogResult Result = MessageBox.Show("Are you sure you want to set the OPC into Bootloader mode?", "Set Bootloader", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    if (Result == DialogResult.Yes)
                    {
                        DoReset(__Global.SPIEnableBootloader);
                    }
                }
                if ((ModifierKeys == (Keys.Control | Keys.Shift)))
                {
                    DialogResult Result = MessageBox.Show("Are you sure you want to reset the OPC?", "Reset", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    if (Result == DialogResult.Yes)
                    {
                        DoReset(__Global.SPIReset);
                    }
                }
            }
            // Ctrl+S stores the current device configuration in non-volatile memory.
            if (((e.KeyCode == Keys.S) && ((ModifierKeys == Keys.Control))))
            {
                DialogResult Result = MessageBox.Show("Are you sure you want to set the current OPC configuration as default?", "Set config as default", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if (Result == DialogResult.Yes)
                {
                    DoSaveConfigInNVR();
                }
            }
            // Ctrl+W writes the configuration parsed from textBox1, and Ctrl+Shift+W writes only
            // the bin weighting index. Parse errors surface here as exception messages.
            if ((e.KeyCode == Keys.W))
            {
                if ((ModifierKeys == Keys.Control))
                {
                    DialogResult Result = MessageBox.Show("Are you sure you want to change the current OPC configuration?", "Change config", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    if (Result == DialogResult.Yes)
                    {
                        try
                        {
                            DoWriteConfig();
                        }
                        catch (Exception ex)
                        {
                            textBox1.AppendText("ERROR WriteConfig " + ex.Message + Environment.NewLine);
                        }
                    }
                }
                if ((ModifierKeys == (Keys.Control | Keys.Shift)))
                {
                    DialogResult Result = MessageBox.Show("Are you sure you want to change the Bin Weighting Index? This will overwrite any unsaved bin weighting data!", "Change config", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                    if (Result == DialogResult.Yes)
                    {
                        try
                        {
                            DoWriteBinWeightingIndex();
                        }
                        catch (Exception ex)
                        {
                            textBox1.AppendText("ERROR WriteBinWeightingIndex " + ex.Message + Environment.NewLine);
                        }
                    }
                }
            }
            // Ctrl+Shift+G writes the first line of textBox1 as the serial number.
            if ((e.KeyCode == Keys.G) && ((ModifierKeys == (Keys.Control | Keys.Shift))))
            {
                DialogResult Result = MessageBox.Show("Are you sure you want to write a serial number? This can only be done once.", "Write SerialNo.", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2);
                if (Result == DialogResult.Yes)
                {
                    this.DoWriteSerNo();
                }
            }
            // Ctrl+R clears the log and prints the serial, info string, firmware version and
            // configuration; the configuration text is in the format Ctrl+W reads back.
            if ((e.KeyCode == Keys.R) && (ModifierKeys == Keys.Control))
            {
                textBox1.Clear();
                SerialString = "";
                if (this.DoReadInfoStr(__Global.SPIReadSerialStr))
                {
                    textBox1.AppendText("SerNo: " + SerialString + Environment.NewLine);
                }
                InfoString = "";
                if (this.DoReadInfoStr(__Global.SPIReadInfoStr))
                {
                    textBox1.AppendText(InfoString + Environment.NewLine);
                }
                if (DoReadFirmwareVerNumeric())
                {
                    textBox1.AppendText("Numeric Firmware version = " + FirmwareVerNumeric[0] + "." + FirmwareVerNumeric[1] + Environment.NewLine);
                }
                if (DoReadConfig(true))
                {
                    this.UpdateDigiPotControls(); //settings; fan,laserpower, laser dac 
                    this.PrintConfigArrays();
                }
            }
            // Ctrl+M shows or hides the mean time-of-flight label.
            if ((e.KeyCode == Keys.M) && ((ModifierKeys == Keys.Control)))
            {
                label_MeanTOF.Visible = !(label_MeanTOF.Visible);
            }
            // Ctrl+F toggles the SCLK speed list, but only while the website label is hidden,
            // which happens in the alternate skin.
            if ((e.KeyCode == Keys.F) && ((ModifierKeys == Keys.Control)) && !(label_LannonixWebsite.Visible))
            {
                comboBox_ClkDiv.Visible = !(comboBox_ClkDiv.Visible);
            }
            // Keeps keystrokes from editing the text of the COM port list.
            if (comboBox_USBISS.Focused)
            {
                e.SuppressKeyPress = true;
            }
        }
        private void chart1_Click(object sender, EventArgs e)
        {
            // Giving the chart focus lets chart1_KeyPress receive the l toggle.
            chart1.Focus(); //for keydown event
        }
        /// <summary>
        /// Creates the CSV file, overwriting any existing one. It writes device details, the bin
        /// tables from the last configuration read and the column heading row.
        /// </summary>
        private void WriteFileHeader()
        {
            // Without a chosen file name nothing is opened, and writer keeps its previous value.
            if (saveFileDialog1.FileName != "")
            {
                // Opens the file for overwrite; the writer stays open until sampling stops, the
                // next recording starts or the form closes.
                if (writer != null) { writer.Close(); }
                // A StreamWriter created from a path truncates the file and uses UTF-8 by default.
                writer = new StreamWriter(saveFileDialog1.FileName);
                // Metadata rows: software version, device serial and info strings, then laser DAC,
                // gain coefficient and ToF factor, each label separated from its value by
                // Delimiter.
                writer.WriteLine("Software ver: OPC-R1 Lannonix " + Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductVersion);
                writer.WriteLine("Device SerNo" + Delimiter + SerialString);
                writer.WriteLine("InfoString" + Delimiter + InfoString);
                writer.WriteLine(__Global.HeadingLaserDAC + Delimiter + LaserDACValue.ToString());
                writer.WriteLine("Gain scaling coeff" + Delimiter + GainScaleCoeff.ToString());
                writer.WriteLine(__Global.HeadingToFtoSFRfactor + Delimiter + ToFtoSFRfactor.ToString());
                // Bin names are zero-padded, Bin00 to Bin15.
                string Datastring = "Bins";
                for (byte i = 0; i <= (BinCount - 1); i++)
                {
                    Datastring = Datastring + Delimiter + "Bin" + i.ToString("D2");
                }
                writer.WriteLine(Datastring);
                //
                Datastring = "Bin low boundary (ADC o/p)";
                // The edge rows list 17 values, one more than the bin rows.
                for (byte i = 0; i <= BinCount; i++)
                {
                    Datastring = Datastring + Delimiter + BinBounds[i].ToString();
                }
                writer.WriteLine(Datastring);
                //
                Datastring = "Bin low boundary (particle diameter [um])";
                // µm edges with two decimals, 17 values.
                for (byte i = 0; i <= BinCount; i++)
                {
                    Datastring = Datastring + Delimiter + BinBounds_um[i].ToString("F2");
                }
                writer.WriteLine(Datastring);
                Datastring = "Bin mean (particle diameter [um])";
                // Bin midpoints and volumes from DoReadConfig, 16 values each.
                for (byte i = 0; i <= (BinCount - 1); i++)
                {
                    Datastring = Datastring + Delimiter + CDiB[i].ToString("F2");
                }
                writer.WriteLine(Datastring);
                //
                Datastring = "Vol of a particle in bin (um3)";
                for (byte i = 0; i <= (BinCount - 1); i++)
                {
                    Datastring = Datastring + Delimiter + V1[i].ToString("F4");
                }
                writer.WriteLine(Datastring);
                //
                Datastring = "Weighting for bin";
                for (byte i = 0; i <= (BinCount - 1); i++)
                {
                    Datastring = Datastring + Delimiter + BinWeightings[i].ToString("F2");
                }
                writer.WriteLine(Datastring);
                writer.WriteLine("Data:");
                //
                Datastring = "OADateTime";
                // Column heading row; its order must match DataString in GetHistogram.
                for (byte i = 0; i <= (BinCount - 1); i++)
                {
                    Datastring = Datastring + Delimiter + "Bin" + i.ToString("D2");
                }
                //
                Datastring += Delimiter + "MeanToFBin1(us)"
                              + Delimiter + "MeanToFBin3(us)"
                              + Delimiter + "MeanToFBin5(us)"
                              + Delimiter + "MeanToFBin7(us)"
                              + Delimiter + "Count/s"
                              + Delimiter + "SamplingPeriod(s)"
                              + Delimiter + "SFR(ml/s)";
                Datastring += Delimiter + "#RejectGlitch"
                              + Delimiter + "#RejectLongTOF"
                              + Delimiter + "Temperature(C)"
                              + Delimiter + "RelativeHumidity(%)";
                // The PM headings embed the cutoff values, so 4.5 gives PM4.5(ug/m3).
                Datastring += Delimiter + "PM" + M_A.ToString() + "(ug/m3)"
                              + Delimiter + "PM" + M_B.ToString() + "(ug/m3)"
                              + Delimiter + "PM" + M_C.ToString() + "(ug/m3)"
                              + Delimiter + "RollMean_PM" + M_A.ToString()
                              + Delimiter + "RollMean_PM" + M_B.ToString()
                              + Delimiter + "RollMean_PM" + M_C.ToString();
                try
                {
                    writer.WriteLine(Datastring);
                }
                catch (Exception ex)
                {
                    this.textBox1.AppendText("Error writing to file");
                }

            }
        }
        /// <summary>Sets the axis labels.</summary>
        /// <param name="UseLUT">Updates the bin labels to particle size in μm (true) or ADC o/p count (false).</param>
        private void SetChart1XAxisLabels(bool UseLUT = true)
        {
            // Writes BinCount+1 labels, one per edge (17 for 16 bins). The designer provides 29
            // custom labels, so indexes 0..16 exist.
            if (UseLUT)
            {
                for (byte i = 0; i <= BinCount; i++)
                {
                    chart1.ChartAreas[0].AxisX.CustomLabels[i].Text = this.MyStrFormat(BinBounds_um[i]);
                }
                // The title records the mode for later comparisons.
                chart1.ChartAreas[0].AxisX.Title = Chart1Title_Size_um;
            }
            else
            {
                for (byte i = 0; i <= BinCount; i++)
                {
                    chart1.ChartAreas[0].AxisX.CustomLabels[i].Text = BinBounds[i].ToString();
                }
                chart1.ChartAreas[0].AxisX.Title = Chart1Title_ADCop;
            }
        }
        private void chart1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            //Clicked on label area toggles bin labels
            if ((e.Y > ((9 * (chart1.Height)) / 10)))
            {
                // Only the bottom tenth, where the axis labels sit, reacts: a 441-pixel chart
                // needs Y above 396. Passing whether the labels currently show ADC output flips
                // them to the other mode.
                SetChart1XAxisLabels((this.chart1.ChartAreas[0].AxisX.Title == Chart1Title_ADCop));
            }
        }
        /// <summary>
        /// One-shot check, restarted by Load and by WndProc on device-change messages. It pauses
        /// sampling, then closes the port and reopens it after 100 ms.
        /// </summary>
        private void timer_USBConnChk_Tick(object sender, EventArgs e)
        {
            // Stops itself, so it runs once per trigger.
            timer_USBConnChk.Stop();
            bool Result;
            bool Cache = timer_PICGetHist.Enabled;
            timer_PICGetHist.Stop();
            try
            {
                Result = true;
                USB_ISS.Close();
                System.Threading.Thread.Sleep(100);
                USB_ISS.Open();
                // Sampling resumes only if it was running and the port reopened.
                if (Cache)
                {
                    timer_PICGetHist.Start();
                }
            }
            catch (Exception ex)
            {
                // The reopen failed, for example because the device was unplugged. The port is
                // removed from the shared list, the session is marked not connected, and sampling
                // stays stopped.
                this.OPCUsedInterfaceFileRemoveText(comboBox_USBISS.Text);
                Result = false;
                button_StartSampling.BackColor = Color.Tomato;
                button_StartSampling.Text = "Start sampling";
                comboBox_USBISS.Text = "Select COM port";
                label_Connected.Text = "Not connected";
            }
            if (!(Result))
            {
                try
                {
                    // Makes sure the port is closed; errors are ignored.
                    USB_ISS.Close();
                }
                catch (Exception ex)
                {
                }
            }
        }
        /// <summary>Formats a <c>double</c>number with two decimals below 1, one decimal below 100 and no decimals onwards.</summary>
        private string MyStrFormat(double ADouble)
        {
            string MyStrFormat;
            // Below 1 gives two decimals (0.35), below 100 one decimal (12.34 → 12.3), and
            // anything else none (150.6 → 151). NaN fails both tests and takes the first branch.
            if (!(ADouble >= 1))
            {
                MyStrFormat = ADouble.ToString("0.00");
            }
            else
            if (!(ADouble >= 100))
            {
                MyStrFormat = ADouble.ToString("#0.0");
            }
            else
            {
                MyStrFormat = ADouble.ToString("#0");
            }

            return MyStrFormat;
        }
        /// <summary>Changes various textboxes and chart visibility when chart display mode is changed.</summary>
        /// <remarks>Displays (0..4) show stop, counts per second, counts per ml, counts per second plot and mass concentration plot.</remarks>
        private void ChangeChartDisplay(byte DisplayNum)
        {
            // Mode numbers come from the radio buttons' Tag values 1..4. Mode 0 hides everything,
            // and unknown numbers fall back to counts per second.
            switch (DisplayNum)
            {
                case 0: //stop displaying data
                    this.ChartDisplayStop();
                    break;
                case 1:
                    this.ChartDisplayCPS();
                    break;
                case 2:
                    this.ChartDisplayCPPML();
                    break;
                case 3:
                    this.ChartDisplayGraph2cps();
                    break;
                case 4:
                    // The mass display needs MrCalc; otherwise counts per second is shown.
                    if (MrCalc)
                    {
                        this.ChartDisplayGraph2ug();
                    }
                    else
                    {
                        this.ChartDisplayCPS();
                    }
                    break;
                default:
                    this.ChartDisplayCPS();
                    break;
            }
        }
        private void ChartDisplayStop()
        {
            // Hides both charts and their captions; this is the state until a device connects.
            chart1.Hide();
            chart2.Hide();
            textBox_YAxis.Hide();
            label_Ymax.Hide();
            label_CountPerSec.Hide();
            label_ppml.Hide();
            ChartDisplayNum = 0;
        }
        private void ChartDisplayCPS()
        {
            // Histogram mode 1: series 0 (counts per second) is visible, the per-ml series is
            // hidden, and the Y max box is available.
            chart1.Series[0].Enabled = true;
            chart1.Series[1].Enabled = false;
            this.chart1.ChartAreas[0].AxisY.Title = "Count / s";
            chart1.Show();
            chart2.Hide();
            textBox_YAxis.Show();
            label_Ymax.Show();
            label_CountPerSec.Show();
            label_ppml.Hide();
            ChartDisplayNum = 1;
        }
        private void ChartDisplayCPPML()
        {
            // Mode 2 shows the per-ml series instead.
            chart1.Series[1].Enabled = true;
            chart1.Series[0].Enabled = false;
            this.chart1.ChartAreas[0].AxisY.Title = "Count / ml";
            chart1.Show();
            chart2.Hide();
            textBox_YAxis.Show();
            label_Ymax.Show();
            label_CountPerSec.Hide();
            label_ppml.Show();
            ChartDisplayNum = 2;
        }
        private void ChartDisplayGraph2cps()
        {
            // Mode 3 shows only the count history line on chart2; the axes are rescaled for the
            // enabled series.
            chart2.Series[0].Enabled = true;
            chart2.Series[1].Enabled = false;
            chart2.Series[2].Enabled = false;
            chart2.Series[3].Enabled = false;
            this.chart2.ChartAreas[0].AxisY.Title = "Count / s";
            chart2.ChartAreas[0].RecalculateAxesScale();
            chart2.Show();
            chart1.Hide();
            textBox_YAxis.Hide();
            label_Ymax.Hide();
            label_CountPerSec.Show();
            label_ppml.Hide();
            ChartDisplayNum = 3;
        }
        private void ChartDisplayGraph2ug()
        {
            // Mode 4 shows the three PM lines and hides the count history.
            chart2.Series[0].Enabled = false;
            chart2.Series[1].Enabled = true;
            chart2.Series[2].Enabled = true;
            chart2.Series[3].Enabled = true;
            this.chart2.ChartAreas[0].AxisY.Title = "Particle mass concentration (µg/m³)";
            chart2.ChartAreas[0].RecalculateAxesScale();
            chart2.Show();
            chart1.Hide();
            textBox_YAxis.Hide();
            label_Ymax.Hide();
            label_CountPerSec.Hide();
            label_ppml.Show();
            ChartDisplayNum = 4;
        }

        /// <summary>
        /// Connects through the chosen port: reopen it at 115200 baud, query the bridge version and
        /// serial number, set the SPI mode and clock, then run DoConnect. Any exception ends with a
        /// log message and the session left not connected.
        /// </summary>
        private void comboBox_USBISS_SelectionChangeCommitted(object sender, EventArgs e)
        {
            label_Connected.Text = "Not connected";
            //deactivate start sampling button
            button_StartSampling.Enabled = false;
            try
            {
                // The previous port is removed from the shared list before switching.
                this.OPCUsedInterfaceFileRemoveText(this.USB_ISS.PortName);
                if (USB_ISS.IsOpen)
                {
                    USB_ISS.DiscardOutBuffer();
                    USB_ISS.DiscardInBuffer();
                    USB_ISS.DiscardOutBuffer();
                    USB_ISS.DiscardInBuffer();
                    USB_ISS.Close();
                }
                // Cleared so that a failed query leaves no bridge marked as found.
                USBISS_found = 0x00;
                // A null selection throws here and is caught below.
                USB_ISS.PortName = this.comboBox_USBISS.SelectedItem.ToString(); //User selects the COM port of the USB-ISS
                // Selecting "None" leaves the port closed.
                if (((USB_ISS != null) && USB_ISS.PortName != "None"))
                {
                    USB_ISS.BaudRate = 115200;
                    USB_ISS.Open();
                    USB_ISS.DiscardOutBuffer();
                    USB_ISS.DiscardInBuffer();
                    USB_ISS.DiscardOutBuffer();
                    USB_ISS.DiscardInBuffer();
                    // Added to the shared list of ports in use.
                    this.OPCUsedInterfaceFileAddText(USB_ISS.PortName);
                    //Request USB-ISS to send version number and serial number
                    SerBuf[0] = 0x5a;
                    SerBuf[1] = 0x01; //Request version string
                    this.iss_transmit(2);
                    // Three-byte reply; a first byte of 0x07 counts as a valid answer, and byte 1
                    // is kept as the version.
                    this.iss_receive(3);
                    if (SerBuf[0] == 0x07)
                    {
                        USBISS_found = SerBuf[1];
                        textBox1.Clear();
                        textBox1.Refresh();
                        textBox1.AppendText("Found USB-ISS Version " + USBISS_found.ToString() + Environment.NewLine);
                        SerBuf[0] = 0x5a;
                        SerBuf[1] = 0x03; //Request serial number string
                        this.iss_transmit(2);
                        this.iss_receive(8);
                        string strTemp = "";
                        // The eight reply bytes become the serial string, one character per byte.
                        for (byte i = 0; i <= 7; i++)
                        {
                            strTemp += Char.ConvertFromUtf32(SerBuf[i]);
                        }
                        textBox1.AppendText("USBISS SerialNo = " + strTemp + Environment.NewLine);
                        //FREQ = 48000000 / (2 * (SPIx_CLKdiv + 1)); 3MHz=(1*48MHz)/(2*(7+1))
                        byte SPIx_CLKdiv = 0x00;
                        // Divider for each list item: 3 MHz→1, 750 kHz→7, 500 kHz→11, 300 kHz→19,
                        // 200 kHz→29, 100 kHz→59, 50 kHz→119. No selection leaves 0.
                        if ((this.comboBox_ClkDiv.SelectedIndex == 0))
                        {
                            SPIx_CLKdiv = 0x01;
                        }
                        if ((this.comboBox_ClkDiv.SelectedIndex == 1))
                        {
                            SPIx_CLKdiv = 0x07;
                        }
                        if ((this.comboBox_ClkDiv.SelectedIndex == 2))
                        {
                            SPIx_CLKdiv = 0x0B;
                        }
                        if ((this.comboBox_ClkDiv.SelectedIndex == 3))
                        {
                            SPIx_CLKdiv = 0x13;
                        }
                        if ((this.comboBox_ClkDiv.SelectedIndex == 4))
                        {
                            SPIx_CLKdiv = 0x1d;
                        }
                        if ((this.comboBox_ClkDiv.SelectedIndex == 5))
                        {
                            SPIx_CLKdiv = 0x3b;
                        }
                        if ((this.comboBox_ClkDiv.SelectedIndex == 6))
                        {
                            SPIx_CLKdiv = 0x77;
                        }
                        SerBuf[0] = 0x5a;
                        SerBuf[1] = 0x02; //PC command code to write bytes to ISS/set SPI parameters
                        SerBuf[2] = 0x92; //SPI mode
                        SerBuf[3] = SPIx_CLKdiv; //1=3MHz; 7=750kHz; 11=500kHz; 19=300kHz; 29=200kHz; 59=100kHz; 119=50kHz.
                        this.iss_transmit(4);
                        // Two-byte reply to the SPI setup, not checked.
                        this.iss_receive(2);
                        // Waits 1 s, then flushes both buffers twice before the first SPI command.
                        Thread.Sleep(1000);
                        //clear any possible residual commands to the USB_ISS's USART hardware buffer.
                        USB_ISS.DiscardOutBuffer();
                        USB_ISS.DiscardInBuffer();
                        USB_ISS.DiscardOutBuffer();
                        USB_ISS.DiscardInBuffer();
                        // Only a successful DoConnect marks the session connected and enables
                        // Start sampling.
                        bool Result = DoConnect();
                        if (Result)
                        {
                            label_Connected.Text = "Connected";
                            //activate start sampling button
                            button_StartSampling.Enabled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                textBox1.AppendText("Exception Serial interface" + Environment.NewLine);
            }
        }

        /// <summary>
        /// Counts processes whose main module has this program's product name, this one included.
        /// Processes whose module can't be read throw and are skipped.
        /// </summary>
        private byte GetNoOfOPCProcessesRunning()
        {
            Process[] processlist = Process.GetProcesses();
            byte NoOfOPCProcessesRunning = 0;
            for (ushort i = 0; i <= (ushort)(processlist.Length - 1); i++)
            {
                try
                {
                    if ((processlist[i].MainModule.FileVersionInfo.ProductName == Process.GetCurrentProcess().MainModule.FileVersionInfo.ProductName))
                    {
                        NoOfOPCProcessesRunning += 1;
                    }
                }
                catch (Exception ex)
                {
                    //This process is run under another user account
                    //or has administrator privilages
                }
            }
            return NoOfOPCProcessesRunning;
        }

        private void OPCUsedInterfaceFileAddText(string TextToWrite)
        {
            // AppendText creates the file if it is missing; each port gets one line.
            StreamWriter Swr = System.IO.File.AppendText(OPCUsedInterfaceFilename);
            try
            {
                Swr.WriteLine(TextToWrite);
                Swr.Flush();
                Swr.Close();
            }
            catch (Exception ex)
            {
            }
        }

        private void OPCUsedInterfaceFileRemoveText(string TextToRemove)
        {
            try
            {
                var lines = System.IO.File.ReadAllLines(OPCUsedInterfaceFilename).ToList();
                if (lines.Count > 0)
                {
                    ushort i = 0;
                    // Removes every matching line, because the index only advances on a non-match:
                    // [COM3, COM3, COM4] minus COM3 leaves [COM4]. A missing file throws, and the
                    // exception is ignored.
                    while (i < lines.Count)
                    {
                        if ((lines[i] == TextToRemove))
                        {
                            lines.RemoveAt(i);
                        }
                        else
                        {
                            i += 1;
                        }
                    }
                }
                System.IO.File.WriteAllLines(OPCUsedInterfaceFilename, lines.ToArray());
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// True if any line equals the text exactly; a missing file gives false.
        /// </summary>
        private bool OPCUsedInterfaceFileCheckText(string TextToCheck)
        {
            bool TextFound = false;
            try
            {
                var lines = System.IO.File.ReadAllLines(OPCUsedInterfaceFilename).ToList();
                if (lines.Count > 0)
                {
                    for (ushort i = 0; i <= (ushort)(lines.Count - 1); i++)
                    {
                        if ((lines[i] == TextToCheck))
                        {
                            TextFound = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return TextFound;
        }

        private void comboBox_USBISS_DropDown(object sender, EventArgs e)
        {
            // The port list is rebuilt on each drop-down, provided a clock speed is selected.
            if ((this.comboBox_ClkDiv.SelectedIndex != -1)) //ie a clk div has been chosen
            {
                this.GetISSDeviceList();
            }
        }

        private void GetISSDeviceList()
        {
            // Rebuilds the list from the system's port names, then adds None once.
            comboBox_USBISS.Items.Clear();
            try
            {
                if (this.USB_ISS.IsOpen)
                {
                    this.USB_ISS.DiscardOutBuffer();
                    this.USB_ISS.DiscardInBuffer();
                }
                if ((System.IO.Ports.SerialPort.GetPortNames().Count() > 0))
                {
                    for (ushort j = 0; j <= (ushort)(System.IO.Ports.SerialPort.GetPortNames().Count() - 1); j++)
                    {
                        string strPort = System.IO.Ports.SerialPort.GetPortNames()[j];
                        string strPortOut = "COM";
                        // Scans numbers from 65535 downward and keeps the first one found in the
                        // name, which is the largest it contains: COM12 contains 12, 2 and 1 and
                        // yields COM12. A name with no digits gives just COM after all 65535
                        // checks.
                        for (ushort i = 65535; i >= 1; i--)
                        {
                            if (strPort.Contains(i.ToString()))
                            {
                                strPortOut += i.ToString();
                                break;
                            }
                        }
                        comboBox_USBISS.Items.Add(strPortOut);
                    }
                }
            }
            finally
            {
                // Placed in finally so the None entry exists even if enumeration threw.
                bool NoneFound = false;
                if ((comboBox_USBISS.Items.Count > 0))
                {
                    for (ushort i = 0; i <= (ushort)(comboBox_USBISS.Items.Count - 1); i++)
                    {
                        if ((comboBox_USBISS.Items[i].ToString() == "None")) { NoneFound = true; }
                    }
                }
                if (!(NoneFound)) { comboBox_USBISS.Items.Add("None"); }
            }
        }

        private void radioButton1_Click(object sender, EventArgs e)
        {

            // Shared by all four radios: the Tag "1".."4" becomes the display number, masked to
            // its low four bits.
            byte DisplayNum = (byte)(Convert.ToByte(((RadioButton)(sender)).Tag) & 0x0F); //get current set Tag
            ChangeChartDisplay(DisplayNum);
        }
        private string TimeSpanToStringDHHMMSS(TimeSpan ATimeSpan)
        {
            // 1 day 2 h 3 min 4 s gives "1, 02:03:04"; days are not padded.
            return ATimeSpan.Days.ToString() +
                   ", " + ATimeSpan.Hours.ToString("d2") +
                   ":" + ATimeSpan.Minutes.ToString("d2") +
                   ":" + ATimeSpan.Seconds.ToString("d2");
        }
        private void TextBoxTime()
        {
            // Writes the same elapsed-time line as the tick handler, replacing the log.
            TimeStamp = DateTime.Now;
            textBox1.Text = "Time elapsed (d, hh:mm:ss) = " + this.TimeSpanToStringDHHMMSS(TimeStamp.Subtract(StartTime)) + Environment.NewLine;
        }
        /// <summary>Serial port sends command to request the USB-ISS version; reads 4 bytes (RxExtraByte = True) or 3 bytes (RxExtraByte = False).</summary>
        private void GetISSversion(bool RxExtraByte)
        {
            // 0x5a 0x01 is the version request also sent at port selection.
            SerBuf[0] = 0x5a;
            SerBuf[1] = 0x01; //Request version string
            this.iss_transmit(2);
            if (RxExtraByte)
            {
                this.iss_receive(4);
            }
            else
            {
                this.iss_receive(3);
            }
        }

        private void button_offset1byte_Click(object sender, EventArgs e)
        {
            button_offset1byte.Hide();
            Offset1byte();
        }

        private void Offset1byte()
        {
            // Clocks one 0x00 byte through the SPI link and reads a one-byte reply; the button
            // hides itself before this runs.
            SerBuf[0] = USBISSasSPI;
            SerBuf[1] = 0x00;
            this.iss_transmit(2);
            this.iss_receive(1);
        }
        /// <summary>Extracts firmware version number from the InfoString.</summary>
        /// <remarks>Returns zero if an error occurs.</remarks>
        private UInt16 ExtractFirmwareVerFromInfoStr(string AString)
        {
            try
            {
                // Takes the 3 characters after the last "OPC-" in InfoString, so "OPC-123" gives
                // 123. Non-numeric text, or a string too short, throws and returns 0.
                return Convert.ToUInt16(AString.Substring(InfoString.LastIndexOf("OPC-") + 4, 3));
            }
            catch (Exception ex)
            {
                return 0;
            }
        }

        private void chart1_SizeChanged(object sender, EventArgs e)
        {
            AdjustChartFonts();
        }

        private void AdjustChartFonts()
        {
            // One font size for all axes of both charts: (height + width) / 80, at least 8. A
            // 494×441 chart gives 935 / 80 = 11.
            int Size = (chart1.Height + chart1.Width) / 80;
            if (Size < 8) { Size = 8; }
            chart1.ChartAreas[0].AxisY.LabelStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", Size);
            chart1.ChartAreas[0].AxisX.LabelStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", chart1.ChartAreas[0].AxisY.LabelStyle.Font.Size);
            chart1.ChartAreas[0].AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", chart1.ChartAreas[0].AxisY.LabelStyle.Font.Size);
            chart1.ChartAreas[0].AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", chart1.ChartAreas[0].AxisY.LabelStyle.Font.Size);
            chart2.ChartAreas[0].AxisY.LabelStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", chart1.ChartAreas[0].AxisY.LabelStyle.Font.Size);
            chart2.ChartAreas[0].AxisX.LabelStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", chart1.ChartAreas[0].AxisY.LabelStyle.Font.Size);
            chart2.ChartAreas[0].AxisY.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", chart1.ChartAreas[0].AxisY.LabelStyle.Font.Size);
            chart2.ChartAreas[0].AxisX.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", chart1.ChartAreas[0].AxisY.LabelStyle.Font.Size);
        }

        private void PrintConfigArrays()
        {
            // The headings and the value order here are what DoWriteConfig searches for, so both
            // sides must change together.
            textBox1.AppendText("Config variables:" + Environment.NewLine);
            //
            textBox1.AppendText(__Global.HeadingValidationPeriod + Environment.NewLine);
            // Shown in µs: raw 24 prints 0.50.
            textBox1.AppendText(((float)(ValidationPeriod) / 48).ToString("F2") + Environment.NewLine);
            //
            textBox1.AppendText(__Global.HeadingMaxTOF + Environment.NewLine);
            // Raw 960 prints 20.00.
            textBox1.AppendText(((float)(MaxTOF) / 48).ToString("F2") + Environment.NewLine);
            //
            textBox1.AppendText(__Global.HeadingBB + Environment.NewLine);
            for (byte i = 0; i <= BinCount; i++)
            {
                textBox1.AppendText(BinBounds[i].ToString() + Environment.NewLine);
            }
            //
            textBox1.AppendText(__Global.HeadingBB_um + Environment.NewLine);
            for (byte i = 0; i <= BinCount; i++)
            {
                textBox1.AppendText(BinBounds_um[i].ToString("F2") + Environment.NewLine);
            }
            //
            textBox1.AppendText(__Global.HeadingPresetBinWeightingIndex + Environment.NewLine);
            textBox1.AppendText(BinWeightingIndex.ToString() + Environment.NewLine);
            //
            textBox1.AppendText(__Global.HeadingBW + Environment.NewLine);
            for (byte i = 0; i <= (BinCount - 1); i++)
            {
                textBox1.AppendText(BinWeightings[i].ToString("F2") + Environment.NewLine);
            }
            //
            textBox1.AppendText(__Global.HeadingGSC + Environment.NewLine);
            textBox1.AppendText(GainScaleCoeff.ToString() + Environment.NewLine);
            //
            textBox1.AppendText(__Global.HeadingSFR + Environment.NewLine);
            textBox1.AppendText(SampleFlowRate.ToString() + Environment.NewLine);
            //
            textBox1.AppendText(__Global.HeadingLaserDAC + Environment.NewLine);
            textBox1.AppendText(LaserDACValue.ToString() + Environment.NewLine);
            //
            textBox1.AppendText("Peripheral/laser power" + Environment.NewLine);
            textBox1.AppendText(PowerON.ToString() + Environment.NewLine);
            //
            textBox1.AppendText("Fan power" + Environment.NewLine);
            textBox1.AppendText(FanPowerON.ToString() + Environment.NewLine);
            //
            textBox1.AppendText(__Global.HeadingToFtoSFRfactor + Environment.NewLine);
            textBox1.AppendText(ToFtoSFRfactor.ToString() + Environment.NewLine);
            //
            textBox1.AppendText(Environment.NewLine + __Global.HeadingPMValues + Environment.NewLine);
            // The three cutoffs follow the PM heading, which is printed after a blank line;
            // DoWriteConfig reads them from the three lines after that heading.
            textBox1.AppendText(M_A.ToString() + Environment.NewLine);
            textBox1.AppendText(M_B.ToString() + Environment.NewLine);
            textBox1.AppendText(M_C.ToString() + Environment.NewLine);
        }
        /// <summary>Calculates the MODBUS CRC value of a byte buffer given the buffer and the number of bytes.</summary>
        /// <param name="ByteArray">Test buffer.</param>
        /// <param name="NumOfBytes">Number of bytes in buffer to iterate through.</param>
        /// <remarks>Buffer array bytes need to be in matching order to firmware (little endian) e.g. 0x2,0xf3,0x1e,0x0 gives 0x37C2.</remarks>
        private UInt16 Get_MODBUS_CRC(byte[] ByteArray, byte NumOfBytes)
        {
            // Reflected CRC-16 with initial value 0xFFFF and constant 0xA001, the bit-reversed
            // form of polynomial 0x8005.
            UInt16 crcValue = 0xFFFF;
            // NumOfBytes - 1 is computed as an int, so 0 runs no iterations and returns 0xFFFF.
            for (byte I = 0; I <= (NumOfBytes - 1); I++)
            {
                crcValue = (UInt16)(crcValue ^ (ByteArray[I]));
                for (byte J = 0; J <= 7; J++)
                {
                    // Shifts right one bit per input bit; when the bit shifted out was 1, 0xA001
                    // is XORed in.
                    if ((crcValue & 0x0001) == 1)
                    {
                        crcValue = (UInt16)(crcValue >> 1);
                        crcValue = (UInt16)(crcValue ^ 0xA001);
                    }
                    else
                    {
                        crcValue = (UInt16)(crcValue >> 1);
                    }
                }
            }
            return crcValue;
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            switch (m.Msg)
            {
                case WM_DEVICECHANGE:
                    // Device-change messages arrive in bursts. Starting the one-shot timer only
                    // when it is idle gives a single port check about a second later, rather than
                    // one per message.
                    if (!(timer_USBConnChk.Enabled))
                    {
                        timer_USBConnChk.InitializeLifetimeService();
                        timer_USBConnChk.Start();
                    }
                    break;
            }
            //handle message promptly
            base.WndProc(ref m);
        }
    }
}

namespace OPC3
{
    partial class OPCMainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel25 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel26 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel27 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel28 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel29 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel30 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel31 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel32 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel33 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel34 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel35 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel36 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel37 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel38 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel39 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel40 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel41 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel42 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel43 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel44 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel45 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel46 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel47 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel48 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel49 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel50 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel51 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel52 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.CustomLabel customLabel53 = new System.Windows.Forms.DataVisualization.Charting.CustomLabel();
            System.Windows.Forms.DataVisualization.Charting.Series series1 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series2 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea2 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            System.Windows.Forms.DataVisualization.Charting.Series series3 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series4 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series5 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.Windows.Forms.DataVisualization.Charting.Series series6 = new System.Windows.Forms.DataVisualization.Charting.Series();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OPCMainForm));
            this.label_Connected = new System.Windows.Forms.Label();
            this.label_SendGet = new System.Windows.Forms.Label();
            this.chart1 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.button_StartSampling = new System.Windows.Forms.Button();
            this.textBox_Repeat = new System.Windows.Forms.TextBox();
            this.timer_PICGetHist = new System.Windows.Forms.Timer(this.components);
            this.textBox_YAxis = new System.Windows.Forms.TextBox();
            this.button_ReadSerNo = new System.Windows.Forms.Button();
            this.label_MeanTOF = new System.Windows.Forms.Label();
            this.checkBox_Save = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.comboBox_USBISS = new System.Windows.Forms.ComboBox();
            this.label_CharCount = new System.Windows.Forms.Label();
            this.textBox_LowBin = new System.Windows.Forms.TextBox();
            this.textBox_HighBin = new System.Windows.Forms.TextBox();
            this.label_CountPerSec = new System.Windows.Forms.Label();
            this.label_ppml = new System.Windows.Forms.Label();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.button_CheckStatus = new System.Windows.Forms.Button();
            this.label_SlaveStatus = new System.Windows.Forms.Label();
            this.label_Repeat = new System.Windows.Forms.Label();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.USB_ISS = new System.IO.Ports.SerialPort(this.components);
            this.chart2 = new System.Windows.Forms.DataVisualization.Charting.Chart();
            this.label_Ymax = new System.Windows.Forms.Label();
            this.timer_USBConnChk = new System.Windows.Forms.Timer(this.components);
            this.radioButton1 = new System.Windows.Forms.RadioButton();
            this.radioButton2 = new System.Windows.Forms.RadioButton();
            this.radioButton3 = new System.Windows.Forms.RadioButton();
            this.radioButton4 = new System.Windows.Forms.RadioButton();
            this.label_LannonixWebsite = new System.Windows.Forms.Label();
            this.label_UH = new System.Windows.Forms.Label();
            this.button_offset1byte = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.comboBox_ClkDiv = new System.Windows.Forms.ComboBox();
            this.label_Fan = new System.Windows.Forms.Label();
            this.label_Laser = new System.Windows.Forms.Label();
            this.numericUpDown_Laser = new System.Windows.Forms.NumericUpDown();
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart2)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Laser)).BeginInit();
            this.SuspendLayout();
            // 
            // label_Connected
            // 
            this.label_Connected.AutoSize = true;
            this.label_Connected.Location = new System.Drawing.Point(6, 9);
            this.label_Connected.Name = "label_Connected";
            this.label_Connected.Size = new System.Drawing.Size(103, 13);
            this.label_Connected.TabIndex = 6;
            this.label_Connected.Text = "Is master connected";
            // 
            // label_SendGet
            // 
            this.label_SendGet.AutoSize = true;
            this.label_SendGet.Location = new System.Drawing.Point(118, 448);
            this.label_SendGet.Name = "label_SendGet";
            this.label_SendGet.Size = new System.Drawing.Size(30, 13);
            this.label_SendGet.TabIndex = 10;
            this.label_SendGet.Text = "Data";
            this.label_SendGet.Visible = false;
            // 
            // chart1
            // 
            customLabel25.FromPosition = -1D;
            customLabel25.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel25.Text = "min";
            customLabel26.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel26.Text = "BB0";
            customLabel26.ToPosition = 1D;
            customLabel27.FromPosition = 1D;
            customLabel27.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel27.Text = "BB1";
            customLabel27.ToPosition = 2D;
            customLabel28.FromPosition = 2D;
            customLabel28.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel28.Text = "BB2";
            customLabel28.ToPosition = 3D;
            customLabel29.FromPosition = 3D;
            customLabel29.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel29.Text = "BB3";
            customLabel29.ToPosition = 4D;
            customLabel30.FromPosition = 4D;
            customLabel30.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel30.Text = "BB4";
            customLabel30.ToPosition = 5D;
            customLabel31.FromPosition = 5D;
            customLabel31.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel31.Text = "BB5";
            customLabel31.ToPosition = 6D;
            customLabel32.FromPosition = 6D;
            customLabel32.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel32.Text = "BB6";
            customLabel32.ToPosition = 7D;
            customLabel33.FromPosition = 7D;
            customLabel33.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel33.Text = "BB7";
            customLabel33.ToPosition = 8D;
            customLabel34.FromPosition = 8D;
            customLabel34.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel34.Text = "BB8";
            customLabel34.ToPosition = 9D;
            customLabel35.FromPosition = 9D;
            customLabel35.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel35.Text = "BB9";
            customLabel35.ToPosition = 10D;
            customLabel36.FromPosition = 10D;
            customLabel36.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel36.Text = "BB10";
            customLabel36.ToPosition = 11D;
            customLabel37.FromPosition = 11D;
            customLabel37.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel37.Text = "BB11";
            customLabel37.ToPosition = 12D;
            customLabel38.FromPosition = 12D;
            customLabel38.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel38.Text = "BB12";
            customLabel38.ToPosition = 13D;
            customLabel39.FromPosition = 13D;
            customLabel39.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel39.Text = "BB13";
            customLabel39.ToPosition = 14D;
            customLabel40.FromPosition = 14D;
            customLabel40.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel40.Text = "BB14";
            customLabel40.ToPosition = 15D;
            customLabel41.FromPosition = 15D;
            customLabel41.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel41.Text = "BB15";
            customLabel41.ToPosition = 16D;
            customLabel42.FromPosition = 16D;
            customLabel42.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel42.Text = "BB16";
            customLabel42.ToPosition = 17D;
            customLabel43.FromPosition = 17D;
            customLabel43.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel43.Text = "BB17";
            customLabel43.ToPosition = 18D;
            customLabel44.FromPosition = 18D;
            customLabel44.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel44.Text = "BB18";
            customLabel44.ToPosition = 19D;
            customLabel45.FromPosition = 19D;
            customLabel45.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel45.Text = "BB19";
            customLabel45.ToPosition = 20D;
            customLabel46.FromPosition = 20D;
            customLabel46.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel46.Text = "BB20";
            customLabel46.ToPosition = 21D;
            customLabel47.FromPosition = 21D;
            customLabel47.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel47.Text = "BB21";
            customLabel47.ToPosition = 22D;
            customLabel48.FromPosition = 22D;
            customLabel48.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel48.Text = "BB22";
            customLabel48.ToPosition = 23D;
            customLabel49.FromPosition = 23D;
            customLabel49.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel49.Text = "BB23";
            customLabel49.ToPosition = 24D;
            customLabel50.FromPosition = 24D;
            customLabel50.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel50.Text = "BB24";
            customLabel50.ToPosition = 25D;
            customLabel51.FromPosition = 25D;
            customLabel51.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel51.Text = "BB25";
            customLabel51.ToPosition = 26D;
            customLabel52.FromPosition = 26D;
            customLabel52.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel52.Text = "BB26";
            customLabel52.ToPosition = 27D;
            customLabel53.FromPosition = 27D;
            customLabel53.GridTicks = System.Windows.Forms.DataVisualization.Charting.GridTickTypes.TickMark;
            customLabel53.Text = "max";
            customLabel53.ToPosition = 28D;
            chartArea1.AxisX.CustomLabels.Add(customLabel25);
            chartArea1.AxisX.CustomLabels.Add(customLabel26);
            chartArea1.AxisX.CustomLabels.Add(customLabel27);
            chartArea1.AxisX.CustomLabels.Add(customLabel28);
            chartArea1.AxisX.CustomLabels.Add(customLabel29);
            chartArea1.AxisX.CustomLabels.Add(customLabel30);
            chartArea1.AxisX.CustomLabels.Add(customLabel31);
            chartArea1.AxisX.CustomLabels.Add(customLabel32);
            chartArea1.AxisX.CustomLabels.Add(customLabel33);
            chartArea1.AxisX.CustomLabels.Add(customLabel34);
            chartArea1.AxisX.CustomLabels.Add(customLabel35);
            chartArea1.AxisX.CustomLabels.Add(customLabel36);
            chartArea1.AxisX.CustomLabels.Add(customLabel37);
            chartArea1.AxisX.CustomLabels.Add(customLabel38);
            chartArea1.AxisX.CustomLabels.Add(customLabel39);
            chartArea1.AxisX.CustomLabels.Add(customLabel40);
            chartArea1.AxisX.CustomLabels.Add(customLabel41);
            chartArea1.AxisX.CustomLabels.Add(customLabel42);
            chartArea1.AxisX.CustomLabels.Add(customLabel43);
            chartArea1.AxisX.CustomLabels.Add(customLabel44);
            chartArea1.AxisX.CustomLabels.Add(customLabel45);
            chartArea1.AxisX.CustomLabels.Add(customLabel46);
            chartArea1.AxisX.CustomLabels.Add(customLabel47);
            chartArea1.AxisX.CustomLabels.Add(customLabel48);
            chartArea1.AxisX.CustomLabels.Add(customLabel49);
            chartArea1.AxisX.CustomLabels.Add(customLabel50);
            chartArea1.AxisX.CustomLabels.Add(customLabel51);
            chartArea1.AxisX.CustomLabels.Add(customLabel52);
            chartArea1.AxisX.CustomLabels.Add(customLabel53);
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelStyle.Angle = -90;
            chartArea1.AxisX.LabelStyle.Format = "G3";
            chartArea1.AxisX.MajorGrid.Enabled = false;
            chartArea1.AxisX.Maximum = 16D;
            chartArea1.AxisX.Minimum = -1D;
            chartArea1.AxisX.Title = "Size bin boundary (μm)";
            chartArea1.AxisY.Maximum = 30D;
            chartArea1.AxisY.Title = "Count / s";
            chartArea1.BackColor = System.Drawing.Color.Transparent;
            chartArea1.BorderDashStyle = System.Windows.Forms.DataVisualization.Charting.ChartDashStyle.Solid;
            chartArea1.Name = "ChartArea1";
            this.chart1.ChartAreas.Add(chartArea1);
            this.chart1.Location = new System.Drawing.Point(143, 12);
            this.chart1.Name = "chart1";
            series1.ChartArea = "ChartArea1";
            series1.Color = System.Drawing.Color.Blue;
            series1.IsVisibleInLegend = false;
            series1.LabelFormat = "F1";
            series1.Name = "Series1";
            series1.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.UInt32;
            series2.ChartArea = "ChartArea1";
            series2.Color = System.Drawing.Color.Green;
            series2.Enabled = false;
            series2.LabelFormat = "F1";
            series2.Name = "Series2";
            this.chart1.Series.Add(series1);
            this.chart1.Series.Add(series2);
            this.chart1.Size = new System.Drawing.Size(494, 441);
            this.chart1.TabIndex = 17;
            this.chart1.Text = "chart1";
            this.chart1.SizeChanged += new System.EventHandler(this.chart1_SizeChanged);
            this.chart1.Click += new System.EventHandler(this.chart1_Click);
            this.chart1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.chart1_KeyPress);
            this.chart1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.chart1_MouseDoubleClick);
            // 
            // button_StartSampling
            // 
            this.button_StartSampling.BackColor = System.Drawing.Color.Tomato;
            this.button_StartSampling.Location = new System.Drawing.Point(6, 106);
            this.button_StartSampling.Name = "button_StartSampling";
            this.button_StartSampling.Size = new System.Drawing.Size(92, 33);
            this.button_StartSampling.TabIndex = 19;
            this.button_StartSampling.Tag = "0";
            this.button_StartSampling.Text = "Start sampling";
            this.toolTip1.SetToolTip(this.button_StartSampling, "Basic continuous sampling; laser and fan always on");
            this.button_StartSampling.UseVisualStyleBackColor = false;
            this.button_StartSampling.Visible = false;
            this.button_StartSampling.Click += new System.EventHandler(this.button_StartSampling_Click);
            // 
            // textBox_Repeat
            // 
            this.textBox_Repeat.Location = new System.Drawing.Point(5, 190);
            this.textBox_Repeat.Name = "textBox_Repeat";
            this.textBox_Repeat.Size = new System.Drawing.Size(47, 20);
            this.textBox_Repeat.TabIndex = 21;
            this.textBox_Repeat.Text = "1000";
            this.toolTip1.SetToolTip(this.textBox_Repeat, "Repeat interval (ms)\r\nMax. 60000");
            this.textBox_Repeat.Visible = false;
            // 
            // timer_PICGetHist
            // 
            this.timer_PICGetHist.Interval = 1000;
            this.timer_PICGetHist.Tick += new System.EventHandler(this.timer_PICGetHist_Tick);
            // 
            // textBox_YAxis
            // 
            this.textBox_YAxis.Location = new System.Drawing.Point(589, 434);
            this.textBox_YAxis.Name = "textBox_YAxis";
            this.textBox_YAxis.Size = new System.Drawing.Size(48, 20);
            this.textBox_YAxis.TabIndex = 22;
            this.textBox_YAxis.Text = "30";
            this.toolTip1.SetToolTip(this.textBox_YAxis, "Y-axis max (press \'Enter\' to activate)");
            this.textBox_YAxis.Visible = false;
            this.textBox_YAxis.KeyDown += new System.Windows.Forms.KeyEventHandler(this.textBox_YAxis_KeyDown);
            // 
            // button_ReadSerNo
            // 
            this.button_ReadSerNo.Location = new System.Drawing.Point(7, 145);
            this.button_ReadSerNo.Name = "button_ReadSerNo";
            this.button_ReadSerNo.Size = new System.Drawing.Size(91, 23);
            this.button_ReadSerNo.TabIndex = 23;
            this.button_ReadSerNo.Text = "Read SerNo";
            this.button_ReadSerNo.UseVisualStyleBackColor = true;
            this.button_ReadSerNo.Visible = false;
            // 
            // label_MeanTOF
            // 
            this.label_MeanTOF.AutoSize = true;
            this.label_MeanTOF.Location = new System.Drawing.Point(4, 354);
            this.label_MeanTOF.Name = "label_MeanTOF";
            this.label_MeanTOF.Size = new System.Drawing.Size(83, 52);
            this.label_MeanTOF.TabIndex = 27;
            this.label_MeanTOF.Text = "MeanToFBin1 =\r\nMeanToFBin3 =\r\nMeanToFBin5 =\r\nMeanToFBin7 =";
            this.label_MeanTOF.Visible = false;
            // 
            // checkBox_Save
            // 
            this.checkBox_Save.AutoCheck = false;
            this.checkBox_Save.AutoSize = true;
            this.checkBox_Save.Enabled = false;
            this.checkBox_Save.Location = new System.Drawing.Point(6, 216);
            this.checkBox_Save.Name = "checkBox_Save";
            this.checkBox_Save.Size = new System.Drawing.Size(79, 17);
            this.checkBox_Save.TabIndex = 31;
            this.checkBox_Save.Text = "Save to file";
            this.checkBox_Save.UseVisualStyleBackColor = true;
            this.checkBox_Save.Visible = false;
            // 
            // comboBox_USBISS
            // 
            this.comboBox_USBISS.FormattingEnabled = true;
            this.comboBox_USBISS.Location = new System.Drawing.Point(6, 433);
            this.comboBox_USBISS.Name = "comboBox_USBISS";
            this.comboBox_USBISS.Size = new System.Drawing.Size(84, 21);
            this.comboBox_USBISS.TabIndex = 59;
            this.toolTip1.SetToolTip(this.comboBox_USBISS, "If using USB_ISS interface to OPC, select COM port associated with interface");
            this.comboBox_USBISS.DropDown += new System.EventHandler(this.comboBox_USBISS_DropDown);
            this.comboBox_USBISS.SelectionChangeCommitted += new System.EventHandler(this.comboBox_USBISS_SelectionChangeCommitted);
            // 
            // label_CharCount
            // 
            this.label_CharCount.Location = new System.Drawing.Point(851, 395);
            this.label_CharCount.Name = "label_CharCount";
            this.label_CharCount.Size = new System.Drawing.Size(39, 13);
            this.label_CharCount.TabIndex = 48;
            this.label_CharCount.Text = "Chars";
            this.label_CharCount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.toolTip1.SetToolTip(this.label_CharCount, "Count of characters in textbox above");
            this.label_CharCount.Visible = false;
            // 
            // textBox_LowBin
            // 
            this.textBox_LowBin.Location = new System.Drawing.Point(9, 433);
            this.textBox_LowBin.Name = "textBox_LowBin";
            this.textBox_LowBin.Size = new System.Drawing.Size(26, 20);
            this.textBox_LowBin.TabIndex = 65;
            this.textBox_LowBin.Text = "0";
            this.toolTip1.SetToolTip(this.textBox_LowBin, "Lowest bin number to include in sum");
            this.textBox_LowBin.Visible = false;
            // 
            // textBox_HighBin
            // 
            this.textBox_HighBin.Location = new System.Drawing.Point(41, 433);
            this.textBox_HighBin.Name = "textBox_HighBin";
            this.textBox_HighBin.Size = new System.Drawing.Size(26, 20);
            this.textBox_HighBin.TabIndex = 66;
            this.textBox_HighBin.Text = "0";
            this.toolTip1.SetToolTip(this.textBox_HighBin, "Highest bin number to include in sum");
            this.textBox_HighBin.Visible = false;
            // 
            // label_CountPerSec
            // 
            this.label_CountPerSec.AutoSize = true;
            this.label_CountPerSec.Location = new System.Drawing.Point(6, 417);
            this.label_CountPerSec.Name = "label_CountPerSec";
            this.label_CountPerSec.Size = new System.Drawing.Size(54, 13);
            this.label_CountPerSec.TabIndex = 34;
            this.label_CountPerSec.Text = "Count/s =";
            this.label_CountPerSec.Visible = false;
            // 
            // label_ppml
            // 
            this.label_ppml.AutoSize = true;
            this.label_ppml.Location = new System.Drawing.Point(7, 417);
            this.label_ppml.Name = "label_ppml";
            this.label_ppml.Size = new System.Drawing.Size(38, 13);
            this.label_ppml.TabIndex = 35;
            this.label_ppml.Text = "#/ml =";
            this.label_ppml.Visible = false;
            // 
            // textBox1
            // 
            this.textBox1.BackColor = System.Drawing.SystemColors.Window;
            this.textBox1.Location = new System.Drawing.Point(643, 132);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.textBox1.Size = new System.Drawing.Size(247, 321);
            this.textBox1.TabIndex = 43;
            this.textBox1.WordWrap = false;
            this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            // 
            // button_CheckStatus
            // 
            this.button_CheckStatus.Location = new System.Drawing.Point(46, 226);
            this.button_CheckStatus.Name = "button_CheckStatus";
            this.button_CheckStatus.Size = new System.Drawing.Size(91, 23);
            this.button_CheckStatus.TabIndex = 51;
            this.button_CheckStatus.Text = "Check status";
            this.button_CheckStatus.UseVisualStyleBackColor = true;
            this.button_CheckStatus.Visible = false;
            this.button_CheckStatus.Click += new System.EventHandler(this.button_CheckStatus_Click);
            // 
            // label_SlaveStatus
            // 
            this.label_SlaveStatus.AutoSize = true;
            this.label_SlaveStatus.Location = new System.Drawing.Point(6, 76);
            this.label_SlaveStatus.Name = "label_SlaveStatus";
            this.label_SlaveStatus.Size = new System.Drawing.Size(37, 13);
            this.label_SlaveStatus.TabIndex = 54;
            this.label_SlaveStatus.Text = "Status";
            this.label_SlaveStatus.Visible = false;
            // 
            // label_Repeat
            // 
            this.label_Repeat.AutoSize = true;
            this.label_Repeat.Location = new System.Drawing.Point(58, 187);
            this.label_Repeat.Name = "label_Repeat";
            this.label_Repeat.Size = new System.Drawing.Size(57, 26);
            this.label_Repeat.TabIndex = 57;
            this.label_Repeat.Text = "Repeat\r\ninterval ms";
            this.label_Repeat.Visible = false;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.DefaultExt = "csv";
            this.saveFileDialog1.Filter = "csv file|*.csv";
            this.saveFileDialog1.Title = "Set output file";
            // 
            // USB_ISS
            // 
            this.USB_ISS.ReadTimeout = 1000;
            this.USB_ISS.RtsEnable = true;
            this.USB_ISS.WriteTimeout = 1000;
            // 
            // chart2
            // 
            chartArea2.AxisX.IsStartedFromZero = false;
            chartArea2.AxisX.LabelAutoFitMinFontSize = 10;
            chartArea2.AxisX.LabelStyle.Font = new System.Drawing.Font("Arial", 10F);
            chartArea2.AxisX.LabelStyle.Format = "HH:mm";
            chartArea2.AxisY.IsLabelAutoFit = false;
            chartArea2.AxisY.LabelStyle.Font = new System.Drawing.Font("Arial", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            chartArea2.AxisY.Title = "M(r) conc. (µg/m³)";
            chartArea2.Name = "ChartArea1";
            this.chart2.ChartAreas.Add(chartArea2);
            legend1.BorderColor = System.Drawing.Color.Black;
            legend1.DockedToChartArea = "ChartArea1";
            legend1.Font = new System.Drawing.Font("Arial", 8F);
            legend1.IsTextAutoFit = false;
            legend1.LegendItemOrder = System.Windows.Forms.DataVisualization.Charting.LegendItemOrder.SameAsSeriesOrder;
            legend1.LegendStyle = System.Windows.Forms.DataVisualization.Charting.LegendStyle.Row;
            legend1.Name = "Legend1";
            this.chart2.Legends.Add(legend1);
            this.chart2.Location = new System.Drawing.Point(143, 12);
            this.chart2.Name = "chart2";
            series3.BorderWidth = 7;
            series3.ChartArea = "ChartArea1";
            series3.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series3.Color = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            series3.IsVisibleInLegend = false;
            series3.Legend = "Legend1";
            series3.Name = "Series_Countpersec";
            series3.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            series4.BorderWidth = 7;
            series4.ChartArea = "ChartArea1";
            series4.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series4.Color = System.Drawing.Color.Blue;
            series4.Legend = "Legend1";
            series4.LegendText = "PM10";
            series4.Name = "Series_PM10";
            series4.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            series5.BorderWidth = 7;
            series5.ChartArea = "ChartArea1";
            series5.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series5.Color = System.Drawing.Color.Red;
            series5.Legend = "Legend1";
            series5.LegendText = "PM2.5";
            series5.Name = "Series_PM2pt5";
            series5.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            series6.BorderWidth = 7;
            series6.ChartArea = "ChartArea1";
            series6.ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.FastLine;
            series6.Color = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(192)))), ((int)(((byte)(0)))));
            series6.Legend = "Legend1";
            series6.LegendText = "PM1";
            series6.Name = "Series_PM1";
            series6.XValueType = System.Windows.Forms.DataVisualization.Charting.ChartValueType.DateTime;
            this.chart2.Series.Add(series3);
            this.chart2.Series.Add(series4);
            this.chart2.Series.Add(series5);
            this.chart2.Series.Add(series6);
            this.chart2.Size = new System.Drawing.Size(494, 441);
            this.chart2.TabIndex = 60;
            this.chart2.Text = "chart2";
            this.chart2.Visible = false;
            this.chart2.DoubleClick += new System.EventHandler(this.chart2_DoubleClick);
            // 
            // label_Ymax
            // 
            this.label_Ymax.AutoSize = true;
            this.label_Ymax.BackColor = System.Drawing.SystemColors.Window;
            this.label_Ymax.Location = new System.Drawing.Point(550, 437);
            this.label_Ymax.Name = "label_Ymax";
            this.label_Ymax.Size = new System.Drawing.Size(36, 13);
            this.label_Ymax.TabIndex = 62;
            this.label_Ymax.Text = "Y max";
            this.label_Ymax.TextAlign = System.Drawing.ContentAlignment.TopRight;
            // 
            // timer_USBConnChk
            // 
            this.timer_USBConnChk.Interval = 1000;
            this.timer_USBConnChk.Tick += new System.EventHandler(this.timer_USBConnChk_Tick);
            // 
            // radioButton1
            // 
            this.radioButton1.AutoSize = true;
            this.radioButton1.Checked = true;
            this.radioButton1.Location = new System.Drawing.Point(5, 255);
            this.radioButton1.Name = "radioButton1";
            this.radioButton1.Size = new System.Drawing.Size(92, 17);
            this.radioButton1.TabIndex = 69;
            this.radioButton1.TabStop = true;
            this.radioButton1.Tag = "1";
            this.radioButton1.Text = "Histogram #/s";
            this.radioButton1.UseVisualStyleBackColor = true;
            this.radioButton1.Visible = false;
            this.radioButton1.Click += new System.EventHandler(this.radioButton1_Click);
            // 
            // radioButton2
            // 
            this.radioButton2.AutoSize = true;
            this.radioButton2.Location = new System.Drawing.Point(5, 278);
            this.radioButton2.Name = "radioButton2";
            this.radioButton2.Size = new System.Drawing.Size(97, 17);
            this.radioButton2.TabIndex = 70;
            this.radioButton2.Tag = "2";
            this.radioButton2.Text = "Histogram #/ml";
            this.radioButton2.UseVisualStyleBackColor = true;
            this.radioButton2.Visible = false;
            this.radioButton2.Click += new System.EventHandler(this.radioButton1_Click);
            // 
            // radioButton3
            // 
            this.radioButton3.AutoSize = true;
            this.radioButton3.Location = new System.Drawing.Point(5, 301);
            this.radioButton3.Name = "radioButton3";
            this.radioButton3.Size = new System.Drawing.Size(97, 17);
            this.radioButton3.TabIndex = 71;
            this.radioButton3.Tag = "3";
            this.radioButton3.Text = "History plot #/s";
            this.radioButton3.UseVisualStyleBackColor = true;
            this.radioButton3.Visible = false;
            this.radioButton3.Click += new System.EventHandler(this.radioButton1_Click);
            // 
            // radioButton4
            // 
            this.radioButton4.AutoSize = true;
            this.radioButton4.Location = new System.Drawing.Point(5, 324);
            this.radioButton4.Name = "radioButton4";
            this.radioButton4.Size = new System.Drawing.Size(134, 17);
            this.radioButton4.TabIndex = 72;
            this.radioButton4.Tag = "4";
            this.radioButton4.Text = "History plot mass conc.";
            this.radioButton4.UseVisualStyleBackColor = true;
            this.radioButton4.Visible = false;
            this.radioButton4.Click += new System.EventHandler(this.radioButton1_Click);
            // 
            // label_LannonixWebsite
            // 
            this.label_LannonixWebsite.AutoSize = true;
            this.label_LannonixWebsite.Location = new System.Drawing.Point(643, 102);
            this.label_LannonixWebsite.Name = "label_LannonixWebsite";
            this.label_LannonixWebsite.Size = new System.Drawing.Size(111, 13);
            this.label_LannonixWebsite.TabIndex = 74;
            this.label_LannonixWebsite.Text = "www.particle-sensors.example";
            // 
            // label_UH
            // 
            this.label_UH.AutoSize = true;
            this.label_UH.Font = new System.Drawing.Font("Microsoft Sans Serif", 6.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label_UH.Location = new System.Drawing.Point(643, 116);
            this.label_UH.Name = "label_UH";
            this.label_UH.Size = new System.Drawing.Size(192, 12);
            this.label_UH.TabIndex = 75;
            this.label_UH.Text = "in association with University of Cyleno";
            // 
            // button_offset1byte
            // 
            this.button_offset1byte.Location = new System.Drawing.Point(815, 41);
            this.button_offset1byte.Name = "button_offset1byte";
            this.button_offset1byte.Size = new System.Drawing.Size(75, 23);
            this.button_offset1byte.TabIndex = 76;
            this.button_offset1byte.Tag = "0";
            this.button_offset1byte.Text = "Offset 1 byte";
            this.button_offset1byte.UseVisualStyleBackColor = true;
            this.button_offset1byte.Visible = false;
            this.button_offset1byte.Click += new System.EventHandler(this.button_offset1byte_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox1.Image = global::OPC3.Properties.Resources.ALPHA_logoblock_No_Ltd;
            this.pictureBox1.Location = new System.Drawing.Point(643, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(247, 87);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 67;
            this.pictureBox1.TabStop = false;
            // 
            // comboBox_ClkDiv
            // 
            this.comboBox_ClkDiv.FormattingEnabled = true;
            this.comboBox_ClkDiv.Items.AddRange(new object[] {
            "3 MHz",
            "750 kHz",
            "500 kHz",
            "300 kHz",
            "200 kHz",
            "100 kHz",
            "50 kHz"});
            this.comboBox_ClkDiv.Location = new System.Drawing.Point(7, 163);
            this.comboBox_ClkDiv.Name = "comboBox_ClkDiv";
            this.comboBox_ClkDiv.Size = new System.Drawing.Size(121, 21);
            this.comboBox_ClkDiv.TabIndex = 77;
            this.comboBox_ClkDiv.Text = "Select SCLK speed";
            this.comboBox_ClkDiv.Visible = false;
            // 
            // label_Fan
            // 
            this.label_Fan.AutoSize = true;
            this.label_Fan.Location = new System.Drawing.Point(65, 28);
            this.label_Fan.Name = "label_Fan";
            this.label_Fan.Size = new System.Drawing.Size(25, 13);
            this.label_Fan.TabIndex = 79;
            this.label_Fan.Text = "Fan";
            this.label_Fan.Visible = false;
            this.label_Fan.Click += new System.EventHandler(this.label_Fan_Click);
            // 
            // label_Laser
            // 
            this.label_Laser.AutoSize = true;
            this.label_Laser.Location = new System.Drawing.Point(7, 28);
            this.label_Laser.Name = "label_Laser";
            this.label_Laser.Size = new System.Drawing.Size(33, 13);
            this.label_Laser.TabIndex = 80;
            this.label_Laser.Text = "Laser";
            this.label_Laser.Visible = false;
            this.label_Laser.Click += new System.EventHandler(this.label_Laser_Click);
            // 
            // numericUpDown_Laser
            // 
            this.numericUpDown_Laser.Location = new System.Drawing.Point(9, 44);
            this.numericUpDown_Laser.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.numericUpDown_Laser.Name = "numericUpDown_Laser";
            this.numericUpDown_Laser.Size = new System.Drawing.Size(51, 20);
            this.numericUpDown_Laser.TabIndex = 81;
            this.numericUpDown_Laser.Visible = false;
            this.numericUpDown_Laser.ValueChanged += new System.EventHandler(this.numericUpDown_Laser_ValueChanged);
            // 
            // OPCMainForm
            // 
            this.ClientSize = new System.Drawing.Size(902, 462);
            this.Controls.Add(this.numericUpDown_Laser);
            this.Controls.Add(this.label_Laser);
            this.Controls.Add(this.label_Fan);
            this.Controls.Add(this.comboBox_ClkDiv);
            this.Controls.Add(this.button_offset1byte);
            this.Controls.Add(this.label_UH);
            this.Controls.Add(this.label_LannonixWebsite);
            this.Controls.Add(this.radioButton4);
            this.Controls.Add(this.radioButton3);
            this.Controls.Add(this.radioButton2);
            this.Controls.Add(this.radioButton1);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.textBox_HighBin);
            this.Controls.Add(this.textBox_LowBin);
            this.Controls.Add(this.label_Ymax);
            this.Controls.Add(this.chart2);
            this.Controls.Add(this.comboBox_USBISS);
            this.Controls.Add(this.label_Repeat);
            this.Controls.Add(this.label_SlaveStatus);
            this.Controls.Add(this.button_CheckStatus);
            this.Controls.Add(this.label_CharCount);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label_ppml);
            this.Controls.Add(this.label_CountPerSec);
            this.Controls.Add(this.checkBox_Save);
            this.Controls.Add(this.label_MeanTOF);
            this.Controls.Add(this.button_ReadSerNo);
            this.Controls.Add(this.textBox_YAxis);
            this.Controls.Add(this.textBox_Repeat);
            this.Controls.Add(this.button_StartSampling);
            this.Controls.Add(this.chart1);
            this.Controls.Add(this.label_SendGet);
            this.Controls.Add(this.label_Connected);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(790, 500);
            this.Name = "OPCMainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "OPC";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OPCMainForm_FormClosing);
            this.Load += new System.EventHandler(this.OPCMainForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OPCMainForm_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.chart1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart2)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericUpDown_Laser)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }



        #endregion

        private System.Windows.Forms.Label label_Connected;
        private System.Windows.Forms.Label label_SendGet;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart1;
        private System.Windows.Forms.TextBox textBox_Repeat;
        private System.Windows.Forms.Timer timer_PICGetHist;
        private System.Windows.Forms.TextBox textBox_YAxis;
        private System.Windows.Forms.Button button_ReadSerNo;
        private System.Windows.Forms.CheckBox checkBox_Save;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.Label label_MeanTOF;
        private System.Windows.Forms.Label label_ppml;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label_CharCount;
        private System.Windows.Forms.Button button_CheckStatus;
        private System.Windows.Forms.Label label_SlaveStatus;
        private System.Windows.Forms.Label label_Repeat;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.IO.Ports.SerialPort USB_ISS;
        private System.Windows.Forms.Button button_StartSampling;
        private System.Windows.Forms.DataVisualization.Charting.Chart chart2;
        private System.Windows.Forms.Label label_Ymax;
        private System.Windows.Forms.Label label_CountPerSec;
        private System.Windows.Forms.Timer timer_USBConnChk;
        private System.Windows.Forms.TextBox textBox_HighBin;
        private System.Windows.Forms.TextBox textBox_LowBin;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.ComboBox comboBox_USBISS;
        private System.Windows.Forms.RadioButton radioButton4;
        private System.Windows.Forms.RadioButton radioButton3;
        private System.Windows.Forms.RadioButton radioButton2;
        private System.Windows.Forms.RadioButton radioButton1;
        private System.Windows.Forms.Label label_LannonixWebsite;
        private System.Windows.Forms.Label label_UH;
        private System.Windows.Forms.Button button_offset1byte;
        private System.Windows.Forms.ComboBox comboBox_ClkDiv;
        private System.Windows.Forms.Label label_Fan;
        private System.Windows.Forms.Label label_Laser;
        private System.Windows.Forms.NumericUpDown numericUpDown_Laser;
    }
}

// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's chart control is not
// implemented). It holds only the members OPC3's form and Designer use, keeps the points the
// program computes and draws the enabled series plainly: columns, or lines for FastLine series,
// scaled to the axes, with the axis titles, custom labels and legend.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum ChartDashStyle { NotSet, Solid }
    public enum GridTickTypes { None, TickMark }
    public enum ChartValueType { Auto, UInt32, DateTime }
    public enum SeriesChartType { Column, FastLine }
    public enum LegendItemOrder { Auto, SameAsSeriesOrder }
    public enum LegendStyle { Table, Row }

    /// <summary>A collection that repaints its chart whenever its content changes.</summary>
    public class ChartCollection<T> : Collection<T>
    {
        internal Action Changed;
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); Changed?.Invoke(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed?.Invoke(); }
        protected override void ClearItems() { base.ClearItems(); Changed?.Invoke(); }
    }

    public class Chart : Control, ISupportInitialize
    {
        public ChartCollection<ChartArea> ChartAreas { get; } = new ChartCollection<ChartArea>();
        public ChartCollection<Series> Series { get; } = new ChartCollection<Series>();
        public ChartCollection<Legend> Legends { get; } = new ChartCollection<Legend>();

        public Chart()
        {
            DoubleBuffered = true;
            BackColor = Color.White;
            ChartAreas.Changed = () => { foreach (ChartArea a in ChartAreas) a.Owner = this; Invalidate(); };
            Series.Changed = () => { foreach (Series s in Series) s.Owner = this; Invalidate(); };
            Legends.Changed = Invalidate;
        }

        public void BeginInit() { }
        public void EndInit() { }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (ChartAreas.Count == 0) return;
            Graphics g = e.Graphics;
            // Only the first chart area is drawn, and every enabled series is plotted in it
            // whatever its ChartArea property says. The library chart draws each area with the
            // series assigned to it.
            ChartArea area = ChartAreas[0];
            List<Series> shown = Series.Where(s => s.Enabled && s.Points.Count > 0).ToList();
            Font xFont = area.AxisX.LabelStyle.Font, yFont = area.AxisY.LabelStyle.Font;
            int bottom = area.AxisX.CustomLabels.Count > 0 ? 70 : 40;
            Rectangle plot = new Rectangle(70, 25, Math.Max(10, Width - 95), Math.Max(10, Height - 25 - bottom));

            // Axis ranges: the values set on the axes, otherwise the data's own range.
            double xMin = area.AxisX.Minimum, xMax = area.AxisX.Maximum, yMin = area.AxisY.Minimum, yMax = area.AxisY.Maximum;
            List<DataPoint> all = shown.SelectMany(s => s.Points).ToList();
            if (double.IsNaN(xMin)) xMin = all.Count > 0 ? all.Min(p => p.XValue) : 0;
            if (double.IsNaN(xMax)) xMax = all.Count > 0 ? all.Max(p => p.XValue) : 1;
            // With no Minimum set, the y axis always starts at 0 here and IsStartedFromZero is
            // never read. The library chart uses that flag when it scales the axis.
            if (double.IsNaN(yMin)) yMin = 0;
            if (double.IsNaN(yMax)) yMax = all.Count > 0 ? all.Max(p => p.YValues[0]) * 1.1 : 1;
            if (xMax <= xMin) xMax = xMin + 1;
            if (yMax <= yMin) yMax = yMin + 1;
            Func<double, float> X = v => (float)(plot.Left + (v - xMin) / (xMax - xMin) * plot.Width);
            Func<double, float> Y = v => (float)(plot.Bottom - (Math.Min(Math.Max(v, yMin), yMax) - yMin) / (yMax - yMin) * plot.Height);

            // Only the plot frame is drawn: MajorGrid.Enabled, ChartArea.BackColor and
            // IsLabelAutoFit are ignored. The library chart draws major grid lines by default,
            // fills the area colour and shrinks labels to fit.
            g.DrawRectangle(Pens.Black, plot);
            for (int i = 0; i <= 5; i++)
            {
                double v = yMin + (yMax - yMin) * i / 5;
                string text = v.ToString(area.AxisY.LabelStyle.Format ?? "G4");
                SizeF size = g.MeasureString(text, yFont);
                g.DrawString(text, yFont, Brushes.Black, plot.Left - size.Width - 3, Y(v) - size.Height / 2);
            }
            if (area.AxisX.CustomLabels.Count > 0)
            {
                foreach (CustomLabel label in area.AxisX.CustomLabels)
                {
                    double centre = (label.FromPosition + label.ToPosition) / 2;
                    if (centre < xMin || centre > xMax) continue;
                    var state = g.Save();
                    g.TranslateTransform(X(centre), plot.Bottom + 3);
                    g.RotateTransform(-area.AxisX.LabelStyle.Angle);
                    g.DrawString(label.Text, xFont, Brushes.Black, 0, -g.MeasureString(label.Text, xFont).Height / 2);
                    g.Restore(state);
                }
            }
            else
            {
                bool dates = shown.Any(s => s.XValueType == ChartValueType.DateTime);
                for (int i = 0; i <= 4; i++)
                {
                    double v = xMin + (xMax - xMin) * i / 4;
                    string text = dates ? DateTime.FromOADate(v).ToString(area.AxisX.LabelStyle.Format ?? "g") : v.ToString("G4");
                    g.DrawString(text, xFont, Brushes.Black, X(v) - g.MeasureString(text, xFont).Width / 2, plot.Bottom + 3);
                }
            }
            if (!string.IsNullOrEmpty(area.AxisX.Title))
            {
                SizeF size = g.MeasureString(area.AxisX.Title, area.AxisX.TitleFont);
                g.DrawString(area.AxisX.Title, area.AxisX.TitleFont, Brushes.Black, plot.Left + (plot.Width - size.Width) / 2, Height - size.Height - 2);
            }
            if (!string.IsNullOrEmpty(area.AxisY.Title))
            {
                var state = g.Save();
                SizeF size = g.MeasureString(area.AxisY.Title, area.AxisY.TitleFont);
                g.TranslateTransform(2, plot.Top + (plot.Height + size.Width) / 2);
                g.RotateTransform(-90);
                g.DrawString(area.AxisY.Title, area.AxisY.TitleFont, Brushes.Black, 0, 0);
                g.Restore(state);
            }

            g.SetClip(plot);
            List<Series> columns = shown.Where(s => s.ChartType == SeriesChartType.Column).ToList();
            foreach (Series s in shown)
            {
                if (s.ChartType == SeriesChartType.FastLine)
                {
                    if (s.Points.Count > 1)
                        using (Pen pen = new Pen(s.Color, s.BorderWidth))
                            g.DrawLines(pen, s.Points.Select(p => new PointF(X(p.XValue), Y(p.YValues[0]))).ToArray());
                    continue;
                }
                double width = 0.8 / columns.Count, offset = -0.4 + width * columns.IndexOf(s);
                using (Brush brush = new SolidBrush(s.Color))
                    foreach (DataPoint p in s.Points)
                    {
                        float left = X(p.XValue + offset), top = Y(p.YValues[0]);
                        g.FillRectangle(brush, left, top, Math.Max(1, X(p.XValue + offset + width) - left), Y(Math.Max(yMin, 0)) - top);
                        if (s.IsValueShownAsLabel)
                            g.DrawString(p.YValues[0].ToString(s.LabelFormat), Font, Brushes.Black, left, top - Font.Height);
                    }
            }
            g.ResetClip();

            // The legend is always one row across the top of the plot, whatever LegendStyle,
            // DockedToChartArea, LegendItemOrder or BorderColor say. The library chart lays out
            // and docks the legend from those settings.
            if (Legends.Count > 0)
            {
                float x = plot.Left + 5;
                foreach (Series s in shown.Where(s => s.IsVisibleInLegend))
                {
                    string text = s.LegendText ?? s.Name;
                    using (Brush brush = new SolidBrush(s.Color)) g.FillRectangle(brush, x, 5, 14, 10);
                    g.DrawString(text, Legends[0].Font, Brushes.Black, x + 16, 3);
                    x += 24 + g.MeasureString(text, Legends[0].Font).Width;
                }
            }
        }
    }

    public class ChartArea
    {
        internal Chart Owner;
        public string Name { get; set; }
        public Color BackColor { get; set; }
        public ChartDashStyle BorderDashStyle { get; set; }
        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        /// <summary>
        /// Here this only repaints; the library method recalculates the axis scales.
        /// </summary>
        public void RecalculateAxesScale() { Owner?.Invalidate(); }
    }

    public class Axis
    {
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public string Title { get; set; } = "";
        public Font TitleFont { get; set; } = new Font("Microsoft Sans Serif", 8f);
        public bool IsLabelAutoFit { get; set; } = true;
        public bool IsStartedFromZero { get; set; } = true;
        public int LabelAutoFitMinFontSize { get; set; } = 6;
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public Grid MajorGrid { get; } = new Grid();
        public ChartCollection<CustomLabel> CustomLabels { get; } = new ChartCollection<CustomLabel>();
    }

    public class LabelStyle
    {
        public int Angle { get; set; }
        public string Format { get; set; }
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8f);
    }

    public class Grid
    {
        public bool Enabled { get; set; } = true;
    }

    public class CustomLabel
    {
        public double FromPosition { get; set; }
        public double ToPosition { get; set; }
        public string Text { get; set; } = "";
        public GridTickTypes GridTicks { get; set; }
    }

    public class Legend
    {
        public string Name { get; set; }
        public Color BorderColor { get; set; }
        public string DockedToChartArea { get; set; }
        public Font Font { get; set; } = new Font("Microsoft Sans Serif", 8f);
        public bool IsTextAutoFit { get; set; }
        public LegendItemOrder LegendItemOrder { get; set; }
        public LegendStyle LegendStyle { get; set; }
    }

    public class Series
    {
        internal Chart Owner;
        bool enabled = true, valueShownAsLabel;

        public Series() { Points.Changed = () => Owner?.Invalidate(); }

        public string Name { get; set; }
        public string ChartArea { get; set; }
        public SeriesChartType ChartType { get; set; } = SeriesChartType.Column;
        public Color Color { get; set; } = Color.SteelBlue;
        public int BorderWidth { get; set; } = 1;
        public bool Enabled { get { return enabled; } set { enabled = value; Owner?.Invalidate(); } }
        public bool IsVisibleInLegend { get; set; } = true;
        public bool IsValueShownAsLabel { get { return valueShownAsLabel; } set { valueShownAsLabel = value; Owner?.Invalidate(); } }
        public string LabelFormat { get; set; }
        public string Legend { get; set; }
        public string LegendText { get; set; }
        public ChartValueType XValueType { get; set; }
        public DataPointCollection Points { get; } = new DataPointCollection();
    }

    public class DataPointCollection : ChartCollection<DataPoint>
    {
        public void AddXY(double xValue, double yValue) { Add(new DataPoint(xValue, yValue)); }
        public void AddXY(DateTime xValue, double yValue) { Add(new DataPoint(xValue.ToOADate(), yValue)); }
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double yValue) { XValue = xValue; YValues = new[] { yValue }; }
        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }
}

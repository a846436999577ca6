// Stand-in for Microsoft's WinForms charting (System.Windows.Forms.DataVisualization.Charting), written
// from this project's callers (005 Forms/StatsPlot, 014 RemoteClientControl): the chart elements, their
// named collections and the point lists. Chart.cs draws them.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public enum AxisType { Primary, Secondary }
    public enum ChartDashStyle { Solid, Dash }
    public enum Docking { Top, Right, Bottom, Left }
    public enum LegendStyle { Column, Row, Table }
    public enum SeriesChartType { Line, FastLine }

    public class ChartNamedElement
    {
        internal Chart m_chart;

        public string Name { get; set; }
    }

    /// <summary>
    /// Elements are looked up by position or by Name; adding one ties it to the chart, which repaints.
    /// </summary>
    public class ChartNamedElementCollection<T> : Collection<T> where T : ChartNamedElement
    {
        readonly Chart m_chart;

        internal ChartNamedElementCollection(Chart chart)
        {
            m_chart = chart;
        }

        public T this[string name]
        {
            get { return this.FirstOrDefault(e => e.Name == name) ?? throw new ArgumentException("No chart element named '" + name + "'.", nameof(name)); }
        }

        protected override void InsertItem(int index, T item)
        {
            item.m_chart = m_chart;
            base.InsertItem(index, item);
            m_chart.Changed();
        }
    }

    public class ChartArea : ChartNamedElement
    {
        internal Series[] m_series = new Series[0];
        internal bool m_secondary;

        public Axis AxisX { get; } = new Axis();
        public Axis AxisY { get; } = new Axis();
        public Axis AxisY2 { get; } = new Axis();
        /// <summary>
        /// Kept only: the chart gives the plots of all its areas the same left and right edges.
        /// </summary>
        public string AlignWithChartArea { get; set; }

        /// <summary>
        /// The scales are worked out from the points on every paint, so this only repaints.
        /// </summary>
        public void RecalculateAxesScale()
        {
            m_chart?.Changed();
        }
    }

    public class Axis
    {
        double m_min, m_max = 1, m_step = 1;

        /// <summary>
        /// NaN (the default) means the end follows the data.
        /// </summary>
        public double Minimum { get; set; } = double.NaN;
        public double Maximum { get; set; } = double.NaN;
        public LabelStyle LabelStyle { get; } = new LabelStyle();
        public Grid MajorGrid { get; } = new Grid();
        public TickMark MinorTickMark { get; } = new TickMark();

        /// <summary>
        /// Picks a step of 1, 2 or 5 times a power of ten giving about five intervals, and widens the
        /// data range to whole steps. Value axes also take in zero.
        /// </summary>
        internal void Scale(IEnumerable<double> values, bool fromZero)
        {
            double lo = double.MaxValue, hi = double.MinValue;
            foreach (double v in values)
            {
                lo = Math.Min(lo, v);
                hi = Math.Max(hi, v);
            }
            if (lo > hi)
            {
                lo = 0;
                hi = 1;
            }
            if (fromZero)
            {
                lo = Math.Min(lo, 0);
                hi = Math.Max(hi, 0);
            }
            if (hi == lo)
            {
                hi += 1;
                if (!fromZero)
                    lo -= 1;
            }
            lo = double.IsNaN(Minimum) ? lo : Minimum;
            hi = double.IsNaN(Maximum) ? hi : Maximum;
            if (hi <= lo)
                hi = lo + 1;
            double raw = (hi - lo) / 5, mag = Math.Pow(10, Math.Floor(Math.Log10(raw))), n = raw / mag;
            m_step = (n <= 1 ? 1 : n <= 2 ? 2 : n <= 5 ? 5 : 10) * mag;
            m_min = double.IsNaN(Minimum) ? Math.Floor(lo / m_step + 1e-9) * m_step : lo;
            m_max = double.IsNaN(Maximum) ? Math.Ceiling(hi / m_step - 1e-9) * m_step : hi;
        }

        internal float Map(double value, float from, float to)
        {
            return (float)(from + (value - m_min) / (m_max - m_min) * (to - from));
        }

        internal IEnumerable<double> Values()
        {
            for (int i = 0; m_min + i * m_step <= m_max + m_step * 1e-9; i++)
                yield return m_min + i * m_step;
        }

        internal float LabelWidth(Graphics g, Font font)
        {
            return LabelStyle.Enabled ? Values().Max(v => g.MeasureString(v.ToString("G10"), font).Width) : 0;
        }
    }

    public class LabelStyle
    {
        public bool Enabled { get; set; } = true;
        public Color ForeColor { get; set; } = Color.Black;
    }

    public class Grid
    {
        public Color LineColor { get; set; } = Color.Gainsboro;
        public ChartDashStyle LineDashStyle { get; set; }
    }

    public class TickMark
    {
        public bool Enabled { get; set; }
    }

    public class Legend : ChartNamedElement
    {
        public Docking Docking { get; set; } = Docking.Right;
        /// <summary>
        /// Table lays the items in a row when docked top or bottom, else in a column.
        /// </summary>
        public LegendStyle LegendStyle { get; set; } = LegendStyle.Table;
    }

    public class Title : ChartNamedElement
    {
        string m_text;

        public string Text { get { return m_text; } set { m_text = value; m_chart?.Changed(); } }
        public ContentAlignment Alignment { get; set; } = ContentAlignment.MiddleCenter;
        /// <summary>
        /// Null draws with the chart's font.
        /// </summary>
        public Font Font { get; set; }
    }

    public class Series : ChartNamedElement
    {
        string m_legendText;

        public Series()
        {
            Points = new DataPointCollection(this);
        }

        public DataPointCollection Points { get; }
        /// <summary>
        /// Name of the chart area and legend showing this series; empty means the first one.
        /// </summary>
        public string ChartArea { get; set; }
        public string Legend { get; set; }
        /// <summary>
        /// Empty shows Name in the legend.
        /// </summary>
        public string LegendText { get { return m_legendText; } set { m_legendText = value; m_chart?.Changed(); } }
        /// <summary>
        /// Both types draw the same straight segments between the points, in the order added.
        /// </summary>
        public SeriesChartType ChartType { get; set; }
        public AxisType YAxisType { get; set; }
        public int BorderWidth { get; set; } = 1;
        /// <summary>
        /// Empty takes a palette colour by the series' position in the chart.
        /// </summary>
        public Color Color { get; set; }
    }

    public class DataPointCollection : Collection<DataPoint>
    {
        readonly Series m_series;

        internal DataPointCollection(Series series)
        {
            m_series = series;
        }

        public int AddXY(double xValue, double yValue)
        {
            Add(new DataPoint(xValue, yValue));
            return Count - 1;
        }

        protected override void InsertItem(int index, DataPoint item)
        {
            base.InsertItem(index, item);
            m_series.m_chart?.Changed();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            m_series.m_chart?.Changed();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            m_series.m_chart?.Changed();
        }
    }

    public class DataPoint
    {
        public DataPoint(double xValue, double yValue)
        {
            XValue = xValue;
            YValues = new[] { yValue };
        }

        public double XValue { get; set; }
        public double[] YValues { get; set; }
    }
}

// Stand-in for Spire.Presentation.Charts (Spire.Presentation library): a chart with its data sheet, series,
// categories, axis and data labels.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Spire.Presentation;

namespace Spire.Presentation.Charts
{
    /// <summary>The kind of chart.</summary>
    public enum ChartType
    {
        /// <summary>Vertical bars, series side by side.</summary>
        ColumnClustered
    }

    /// <summary>Where an axis is drawn.</summary>
    public enum AxisPositionType
    {
        /// <summary>The default position.</summary>
        Default,

        /// <summary>At the bottom.</summary>
        Bottom
    }

    /// <summary>Where an axis's tick labels are drawn.</summary>
    public enum TickLabelPositionType
    {
        /// <summary>Next to the axis.</summary>
        NextTo,

        /// <summary>At the low end of the crossing axis.</summary>
        Low
    }

    /// <summary>Where a data label is drawn.</summary>
    public enum ChartDataLabelPosition
    {
        /// <summary>The default position.</summary>
        Default,

        /// <summary>Past the end of the bar.</summary>
        OutsideEnd
    }

    /// <summary>
    /// A cell of a chart's data sheet.
    /// </summary>
    public class ChartDataCell
    {
        /// <summary>The cell's value.</summary>
        public object Value { get; set; }

        /// <summary>The cell's value as text.</summary>
        public string Text
        {
            get { return Convert.ToString(Value); }
            set { Value = value; }
        }
    }

    /// <summary>
    /// A rectangle of cells of a chart's data sheet.
    /// </summary>
    public class CellRange
    {
        internal CellRange(ChartData data, int firstRow, int firstColumn, int lastRow, int lastColumn)
        {
            Data = data;
            FirstRow = firstRow;
            FirstColumn = firstColumn;
            LastRow = lastRow;
            LastColumn = lastColumn;
        }

        internal ChartData Data { get; }
        internal int FirstRow { get; }
        internal int FirstColumn { get; }
        internal int LastRow { get; }
        internal int LastColumn { get; }

        internal IEnumerable<ChartDataCell> Cells
        {
            get
            {
                for (int r = FirstRow; r <= LastRow; r++)
                    for (int c = FirstColumn; c <= LastColumn; c++)
                        yield return Data[r, c];
            }
        }
    }

    /// <summary>
    /// The data sheet of a chart: row 0 and column 0 hold the labels.
    /// </summary>
    public class ChartData
    {
        private readonly Dictionary<Tuple<int, int>, ChartDataCell> _cells = new Dictionary<Tuple<int, int>, ChartDataCell>();

        /// <summary>The cell at the row and column.</summary>
        public ChartDataCell this[int row, int column]
        {
            get
            {
                var key = Tuple.Create(row, column);
                if (!_cells.TryGetValue(key, out var cell))
                    _cells[key] = cell = new ChartDataCell();
                return cell;
            }
        }

        /// <summary>The cells from the first to the last row and column.</summary>
        public CellRange this[int firstRow, int firstColumn, int lastRow, int lastColumn]
        {
            get { return new CellRange(this, firstRow, firstColumn, lastRow, lastColumn); }
        }
    }

    /// <summary>
    /// A data label of a series.
    /// </summary>
    public class ChartDataLabel
    {
        /// <summary>Whether the value is shown.</summary>
        public bool LabelValueVisible { get; set; }

        /// <summary>Where the label is drawn.</summary>
        public ChartDataLabelPosition Position { get; set; }
    }

    /// <summary>
    /// The data labels of a series; label k belongs to point k.
    /// </summary>
    public class ChartDataLabelCollection
    {
        private readonly List<ChartDataLabel> _labels = new List<ChartDataLabel>();

        internal IList<ChartDataLabel> All
        {
            get { return _labels; }
        }

        /// <summary>
        /// Adds the label of the next point.
        /// </summary>
        public ChartDataLabel Add()
        {
            var label = new ChartDataLabel();
            _labels.Add(label);
            return label;
        }
    }

    /// <summary>
    /// A series of a chart.
    /// </summary>
    public class ChartSeriesDataFormat
    {
        internal ChartSeriesDataFormat(ChartDataCell name)
        {
            Name = name;
        }

        internal ChartDataCell Name { get; }

        /// <summary>The cells holding the series' values.</summary>
        public CellRange Values { get; set; }

        /// <summary>The bar fill.</summary>
        public FillFormat Fill { get; } = new FillFormat();

        /// <summary>Whether bars below zero are drawn inverted.</summary>
        public bool InvertIfNegative { get; set; } = true;

        /// <summary>The data labels.</summary>
        public ChartDataLabelCollection DataLabels { get; } = new ChartDataLabelCollection();
    }

    /// <summary>
    /// The series of a chart, made from the cells of <see cref="SeriesLabel"/>.
    /// </summary>
    public class ChartSeriesFormatCollection
    {
        private readonly List<ChartSeriesDataFormat> _series = new List<ChartSeriesDataFormat>();
        private CellRange _seriesLabel;

        /// <summary>The series at the index.</summary>
        public ChartSeriesDataFormat this[int index]
        {
            get { return _series[index]; }
        }

        internal IList<ChartSeriesDataFormat> All
        {
            get { return _series; }
        }

        /// <summary>The cells naming the series; setting it makes one series for each cell.</summary>
        public CellRange SeriesLabel
        {
            get { return _seriesLabel; }
            set
            {
                _seriesLabel = value;
                _series.Clear();
                if (value != null)
                    _series.AddRange(value.Cells.Select(c => new ChartSeriesDataFormat(c)));
            }
        }
    }

    /// <summary>
    /// The categories of a chart.
    /// </summary>
    public class ChartCategoryCollection
    {
        /// <summary>The cells naming the categories.</summary>
        public CellRange CategoryLabels { get; set; }
    }

    /// <summary>
    /// An axis of a chart.
    /// </summary>
    public class ChartAxis
    {
        /// <summary>Where the axis is drawn.</summary>
        public AxisPositionType Position { get; set; }

        /// <summary>Where the tick labels are drawn.</summary>
        public TickLabelPositionType TickLabelPosition { get; set; }
    }

    /// <summary>
    /// A chart placed on a slide.
    /// </summary>
    public class Chart : Shape
    {
        internal Chart(ChartType type, RectangleF frame)
            : base(frame)
        {
            Type = type;
        }

        internal ChartType Type { get; }

        /// <summary>The data sheet.</summary>
        public ChartData ChartData { get; } = new ChartData();

        /// <summary>The series.</summary>
        public ChartSeriesFormatCollection Series { get; } = new ChartSeriesFormatCollection();

        /// <summary>The categories.</summary>
        public ChartCategoryCollection Categories { get; } = new ChartCategoryCollection();

        /// <summary>The category axis.</summary>
        public ChartAxis PrimaryCategoryAxis { get; } = new ChartAxis();

        /// <summary>Whether the legend is shown.</summary>
        public bool HasLegend { get; set; } = true;
    }
}

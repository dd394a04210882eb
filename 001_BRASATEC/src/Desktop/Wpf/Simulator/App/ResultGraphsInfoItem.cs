/*
 * Describes one chart to display: a label, an optional segment, the chart type, and the data for
 * that type. Each factory sets exactly one data property, the one that matches Type, and leaves
 * the other data properties null, so consumers must read the property that matches Type. All
 * setters are private, so an item does not change after its factory returns it.
 */
using System.Collections.ObjectModel;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ResultGraphsInfoItem
    {
        public string Label { get; private set; }
        public string Segment { get; private set; }
        public ChartType Type { get; private set; }
        public CategoricalChartDataCollection PieInfo { get; private set; }
        public ObservableCollection<CategoricalChartSeries> BarInfo { get; private set; }
        public ObservableCollection<CategoricalChartSeries> ColumnInfo { get; private set; }
        public ObservableCollection<CategoricalChartSeries> LineInfo { get; private set; }
        public ObservableCollection<NumericChartSeries> ScatterInfo { get; private set; }

        /// <summary>
        /// The private constructor means items can only be built through the factories below.
        /// </summary>
        private ResultGraphsInfoItem() { }

        public static ResultGraphsInfoItem CreatePie(string label, string segment, CategoricalChartDataCollection info)
        {
            var item = new ResultGraphsInfoItem();
            item.Label = label;
            // An empty segment becomes null for pie charts. CreateLine and CreateScatter pass the
            // segment unchanged, so "" stays "" there.
            if (string.IsNullOrEmpty(segment) == false)
            {
                item.Segment = segment;
            }
            else
            {
                item.Segment = null;
            }
            item.Type = ChartType.Pie;
            item.PieInfo = info;
            return item;
        }

        /// <summary>
        /// Bar and column charts always have a null segment.
        /// </summary>
        public static ResultGraphsInfoItem CreateBar(string label, ObservableCollection<CategoricalChartSeries> info)
        {
            return new ResultGraphsInfoItem()
            {
                Label = label,
                Segment = null,
                Type = ChartType.Bar,
                BarInfo = info
            };
        }

        public static ResultGraphsInfoItem CreateColumn(string label, ObservableCollection<CategoricalChartSeries> info)
        {
            return new ResultGraphsInfoItem()
            {
                Label = label,
                Segment = null,
                Type = ChartType.Column,
                ColumnInfo = info
            };
        }

        public static ResultGraphsInfoItem CreateLine(string label, string segment, ObservableCollection<CategoricalChartSeries> info)
        {
            return new ResultGraphsInfoItem()
            {
                Label = label,
                Segment = segment,
                Type = ChartType.Line,
                LineInfo = info
            };
        }

        public static ResultGraphsInfoItem CreateScatter(string label, string segment, ObservableCollection<NumericChartSeries> info)
        {
            return new ResultGraphsInfoItem()
            {
                Label = label,
                Segment = segment,
                Type = ChartType.Scatter,
                ScatterInfo = info
            };
        }
    }
}

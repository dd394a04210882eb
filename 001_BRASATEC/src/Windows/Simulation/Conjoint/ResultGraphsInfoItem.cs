/*
 * Describes one result chart with a label, an optional segment, a chart type and its data. The
 * data sits in the one payload property that matches Type. The private constructor forces creation
 * through the factory methods, each of which fills only its own payload and leaves the other
 * payloads null. Pie turns an empty segment into null, Bar and Column always have none, and Line
 * and Scatter keep the segment exactly as given.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Desktop.Wpf.Application;
using BRASATEC.Desktop.Wpf.Data.Segmentation;
using BRASATEC.Diagnostics.Core;
using System;
using System.Collections.ObjectModel;
using System.Windows;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class ResultGraphsInfoItem
    {
        public string Label { get; private set; }
        public string Segment { get; private set; }
        public ChartType Type { get; private set; }

        /// <summary>
        /// Only the property matching Type is non-null; readers should switch on Type before using
        /// one.
        /// </summary>
        public CategoricalChartDataCollection PieInfo { get; private set; }
        public ObservableCollection<CategoricalChartSeries> BarInfo { get; private set; }
        public ObservableCollection<CategoricalChartSeries> ColumnInfo { get; private set; }
        public ObservableCollection<CategoricalChartSeries> LineInfo { get; private set; }
        public ObservableCollection<NumericChartSeries> ScatterInfo { get; private set; }

        /// <summary>
        /// Private, so every instance comes from a factory with Type set consistently.
        /// </summary>
        private ResultGraphsInfoItem() { }
        public static ResultGraphsInfoItem CreatePie(string label, string segment, CategoricalChartDataCollection info)
        {
            var item = new ResultGraphsInfoItem { Label = label };
            // Null and empty both end as null, so consumers need test only for null.
            if (!string.IsNullOrEmpty(segment))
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

        public static ResultGraphsInfoItem CreateBar(string label, ObservableCollection<CategoricalChartSeries> info)
        {
            // Bar and Column charts carry no segment at all.
            return new ResultGraphsInfoItem { Label = label, Segment = null, Type = ChartType.Bar, BarInfo = info };
        }

        public static ResultGraphsInfoItem CreateColumn(string label, ObservableCollection<CategoricalChartSeries> info)
        {
            return new ResultGraphsInfoItem { Label = label, Segment = null, Type = ChartType.Column, ColumnInfo = info };
        }

        public static ResultGraphsInfoItem CreateLine(string label, string segment, ObservableCollection<CategoricalChartSeries> info)
        {
            // Segment is passed through unchanged, so an empty string stays empty, unlike in
            // CreatePie.
            return new ResultGraphsInfoItem { Label = label, Segment = segment, Type = ChartType.Line, LineInfo = info };
        }

        public static ResultGraphsInfoItem CreateScatter(string label, string segment, ObservableCollection<NumericChartSeries> info)
        {
            return new ResultGraphsInfoItem { Label = label, Segment = segment, Type = ChartType.Scatter, ScatterInfo = info };
        }
    }
}

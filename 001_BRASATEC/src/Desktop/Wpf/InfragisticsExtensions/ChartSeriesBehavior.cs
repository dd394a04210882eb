namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions {
    using Infragistics.Controls.Charts;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;

    public class ChartSeriesBehavior : DependencyObject {
        /// <summary>
        /// The chart owns the series info: a collection of CategoricalChartSeries or of NumericChartSeries, whose series it
        /// plots over its own axes. On change, the old info is detached before the new one
        /// attaches, and any target that is not a XamDataChart is ignored.
        /// </summary>
        public static readonly DependencyProperty CategoricalChartSeriesProperty = DependencyProperty.RegisterAttached("CategoricalChartSeries", typeof(IEnumerable<CategoricalChartSeries>), typeof(ChartSeriesBehavior), new PropertyMetadata(null, (o, e) => OnCategoricalChartSeriesChanged(o as XamDataChart, e.OldValue as IEnumerable<CategoricalChartSeries>, e.NewValue as IEnumerable<CategoricalChartSeries>)));
        public static readonly DependencyProperty NumericChartSeriesProperty = DependencyProperty.RegisterAttached("NumericChartSeries", typeof(IEnumerable<NumericChartSeries>), typeof(ChartSeriesBehavior), new PropertyMetadata(null, (o, e) => OnNumericChartSeriesChanged(o as XamDataChart, e.OldValue as IEnumerable<NumericChartSeries>, e.NewValue as IEnumerable<NumericChartSeries>)));

        public static IEnumerable<CategoricalChartSeries> GetCategoricalChartSeries(DependencyObject target) => target.GetValue(CategoricalChartSeriesProperty) as IEnumerable<CategoricalChartSeries>;
        /// <summary>
        /// The value is typed object here but stored as a collection of CategoricalChartSeries; other types are
        /// rejected by the dependency property when set.
        /// </summary>
        public static void SetCategoricalChartSeries(DependencyObject target, object value) => target.SetValue(CategoricalChartSeriesProperty, value);

        private static void OnCategoricalChartSeriesChanged(XamDataChart chart, IEnumerable<CategoricalChartSeries> oldVal, IEnumerable<CategoricalChartSeries> newVal) {
            if (chart is null)
                return;

            oldVal?.DetachOwner(chart);
            newVal?.AttachOwner(chart);
        }

        public static IEnumerable<NumericChartSeries> GetNumericChartSeries(DependencyObject target) => target.GetValue(NumericChartSeriesProperty) as IEnumerable<NumericChartSeries>;
        /// <summary>
        /// Same rule as the categorical setter: the value must be a collection of NumericChartSeries.
        /// </summary>
        public static void SetNumericChartSeries(DependencyObject target, object value) => target.SetValue(NumericChartSeriesProperty, value);
        private static void OnNumericChartSeriesChanged(XamDataChart chart, IEnumerable<NumericChartSeries> oldVal, IEnumerable<NumericChartSeries> newVal) {
            if (chart is null)
                return;

            oldVal?.DetachOwner(chart);
            newVal?.AttachOwner(chart);
        }
    }

    /// <summary>
    /// Puts the series of a series info on its owning chart and takes them off again.
    /// </summary>
    internal static class ChartSeriesOwner {
        /// <summary>
        /// Adds a bar, line or column series (as each item's Type says) of the item's Source over the chart's axes of
        /// the series' kind; the chart's category axes take their categories from the first item's Source.
        /// </summary>
        public static void AttachOwner(this IEnumerable<CategoricalChartSeries> series, XamDataChart chart) {
            foreach (var axis in chart.Axes.OfType<CategoryAxisBase>())
                axis.ItemsSource = series.FirstOrDefault()?.Source;
            foreach (var info in series) {
                AnchoredCategorySeries s;
                switch (info.Type) {
                    case ChartType.Bar:
                        s = new BarSeries() { XAxis = chart.Axes.OfType<NumericXAxis>().FirstOrDefault(), YAxis = chart.Axes.OfType<CategoryYAxis>().FirstOrDefault() };
                        break;
                    case ChartType.Line:
                        s = new LineSeries() { XAxis = chart.Axes.OfType<CategoryXAxis>().FirstOrDefault(), YAxis = chart.Axes.OfType<NumericYAxis>().FirstOrDefault() };
                        break;
                    default:
                        s = new ColumnSeries() { XAxis = chart.Axes.OfType<CategoryXAxis>().FirstOrDefault(), YAxis = chart.Axes.OfType<NumericYAxis>().FirstOrDefault() };
                        break;
                }
                s.ItemsSource = info.Source;
                s.ValueMemberPath = info.ValueMemberPath;
                s.Title = info.SeriesLabel;
                chart.Series.Add(s);
            }
        }

        /// <summary>
        /// Adds a scatter series of each item's Source over the chart's numeric axes.
        /// </summary>
        public static void AttachOwner(this IEnumerable<NumericChartSeries> series, XamDataChart chart) {
            foreach (var info in series) {
                // The member paths are the X and Y properties of NumericChartDataItem.
                chart.Series.Add(new ScatterSeries() { ItemsSource = info.Source, Title = info.SeriesLabel, XMemberPath = "X", YMemberPath = "Y", XAxis = chart.Axes.OfType<NumericXAxis>().FirstOrDefault(), YAxis = chart.Axes.OfType<NumericYAxis>().FirstOrDefault() });
            }
        }

        /// <summary>
        /// Takes the series off the chart; a chart shows one series info at a time.
        /// </summary>
        public static void DetachOwner(this IEnumerable<CategoricalChartSeries> series, XamDataChart chart) => chart.Series.Clear();

        public static void DetachOwner(this IEnumerable<NumericChartSeries> series, XamDataChart chart) => chart.Series.Clear();
    }
}

namespace BRASATEC.Windows.Simulation.Conjoint {
    using Infragistics.Controls.Charts;
    using System.Windows;

    internal class ChartSeriesBehavior : DependencyObject {
        /// <summary>
        /// The chart owns the series info. On change, the old info is detached before the new one
        /// attaches, and any target that is not a XamDataChart is ignored.
        /// </summary>
        public static readonly DependencyProperty CategoricalChartSeriesProperty = DependencyProperty.RegisterAttached("CategoricalChartSeries", typeof(CategoricalChartSeriesInfo), typeof(ChartSeriesBehavior), new PropertyMetadata(null, (o, e) => OnCategoricalChartSeriesChanged(o as XamDataChart, e.OldValue as CategoricalChartSeriesInfo, e.NewValue as CategoricalChartSeriesInfo)));
        public static readonly DependencyProperty NumericChartSeriesProperty = DependencyProperty.RegisterAttached("NumericChartSeries", typeof(NumericChartSeriesInfo), typeof(ChartSeriesBehavior), new PropertyMetadata(null, (o, e) => OnNumericChartSeriesChanged(o as XamDataChart, e.OldValue as NumericChartSeriesInfo, e.NewValue as NumericChartSeriesInfo)));

        public static CategoricalChartSeriesInfo GetCategoricalChartSeries(DependencyObject target) => target.GetValue(CategoricalChartSeriesProperty) as CategoricalChartSeriesInfo;
        /// <summary>
        /// The value is typed object here but stored as CategoricalChartSeriesInfo; other types are
        /// rejected by the dependency property when set.
        /// </summary>
        public static void SetCategoricalChartSeries(DependencyObject target, object value) => target.SetValue(CategoricalChartSeriesProperty, value);

        private static void OnCategoricalChartSeriesChanged(XamDataChart chart, CategoricalChartSeriesInfo oldVal, CategoricalChartSeriesInfo newVal) {
            if (chart is null)
                return;

            oldVal?.DetachOwner(chart);
            newVal?.AttachOwner(chart);
        }

        public static NumericChartSeriesInfo GetNumericChartSeries(DependencyObject target) => target.GetValue(NumericChartSeriesProperty) as NumericChartSeriesInfo;
        /// <summary>
        /// Same rule as the categorical setter: the value must be a NumericChartSeriesInfo.
        /// </summary>
        public static void SetNumericChartSeries(DependencyObject target, object value) => target.SetValue(NumericChartSeriesProperty, value);
        private static void OnNumericChartSeriesChanged(XamDataChart chart, NumericChartSeriesInfo oldVal, NumericChartSeriesInfo newVal) {
            if (chart is null)
                return;

            oldVal?.DetachOwner(chart);
            newVal?.AttachOwner(chart);
        }
    }

    public class CategoricalChartDataItem {
        public string Label { get; set; }
        public double Value { get; set; }
    }

    public class CategoricalChartDataCollection : System.Collections.ObjectModel.ObservableCollection<CategoricalChartDataItem> {
        public ChartValueType ValueType { get; private set; }

        public CategoricalChartDataCollection(System.Collections.Generic.IEnumerable<string> labels,
                                              System.Collections.Generic.IEnumerable<double> values,
                                              ChartValueType valuetype) {
            
            // Labels and values are paired by index. The loop is driven by the label count, so
            // fewer values than labels throws, and extra values are dropped.
            var las = System.Linq.Enumerable.ToArray(labels);
            var vas = System.Linq.Enumerable.ToArray(values);
            this.ValueType = valuetype;
            switch (valuetype) {
                case ChartValueType.Percentage:
                    // Percentage divides each value by the total, so 1, 3 gives 0.25, 0.75. A zero
                    // total yields NaN or infinity.
                    var sum = System.Linq.Enumerable.Sum(values);
                    // The original values sequence is enumerated again here, so a one-pass
                    // sequence would produce different results.
                    vas = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(values, d => d / sum));
                    break;
                // Other value types keep the values unchanged.
                case ChartValueType.UnnormalizedPercentage:
                    vas = System.Linq.Enumerable.ToArray(values);
                    break;
            }
            for (var i=0; i<las.Length; ++i) {
                this.Add(new CategoricalChartDataItem() { Label = las[i], Value = vas[i] });
            }
        }
    }

    public class CategoricalChartSeries {
        public string SeriesLabel { get; set; }
        public ChartType Type { get; set; }
        public ChartValueType ValueType { get; set; }
        public CategoricalChartDataCollection Source { get; set; }
        public string ValueMemberPath { get; private set; }
        public int Precision { get; set; }
        public System.Globalization.CultureInfo Locale { get; set; }
        public string ValueAxisLabel { get; set; }
        public string CategoryAxisLabel { get; set; }

        public CategoricalChartSeries() {
            ValueType = ChartValueType.Percentage;
            // This must match the Value property of CategoricalChartDataItem for the chart binding
            // to resolve.
            this.ValueMemberPath = "Value";
        }
    }
}

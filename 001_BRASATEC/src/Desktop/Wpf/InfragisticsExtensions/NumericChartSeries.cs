using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// One point of a scatter chart: its X and Y values, the values of the other dimensions
    /// (shown with the point) and its label.
    /// </summary>
    public class NumericChartDataItem
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double[] OtherValues { get; set; }

        public string Label { get; set; }
    }

    /// <summary>
    /// The points of a scatter chart. The sequences are paired by position; each dimension is
    /// scaled as its value type says.
    /// </summary>
    public class NumericChartDataCollection : ObservableCollection<NumericChartDataItem>
    {
        public NumericChartDataCollection(IEnumerable<double> xvalues, IEnumerable<double> yvalues, IEnumerable<double[]> othervalues,
            ChartValueType xvaluetype, ChartValueType yvaluetype, ChartValueType[] othervaluetypes, IEnumerable<string> labels)
        {
            var xs = ChartValueScaling.Scale(xvalues.ToArray(), xvaluetype);
            var ys = ChartValueScaling.Scale(yvalues.ToArray(), yvaluetype);
            var others = othervalues.ToArray();
            var otherscaled = Enumerable.Range(0, othervaluetypes.Length)
                .Select(d => ChartValueScaling.Scale(others.Select(o => o[d]).ToArray(), othervaluetypes[d]))
                .ToArray();
            var las = labels.ToArray();
            for (int i = 0; i < xs.Length; i++)
            {
                Add(new NumericChartDataItem
                {
                    X = xs[i],
                    Y = ys[i],
                    OtherValues = otherscaled.Select(d => d[i]).ToArray(),
                    Label = las[i]
                });
            }
        }
    }

    /// <summary>
    /// One series of a scatter chart with its axes' labels and value types.
    /// </summary>
    public class NumericChartSeries
    {
        public string SeriesLabel { get; set; }

        public ChartType Type { get; set; }

        public ChartValueType XValueType { get; set; }

        public ChartValueType YValueType { get; set; }

        public ChartValueType[] OtherValueTypes { get; set; }

        public NumericChartDataCollection Source { get; set; }

        public int Precision { get; set; }

        public CultureInfo Locale { get; set; }

        public string XAxisLabel { get; set; }

        public string YAxisLabel { get; set; }

        public string[] OtherAxisLabels { get; set; }
    }
}

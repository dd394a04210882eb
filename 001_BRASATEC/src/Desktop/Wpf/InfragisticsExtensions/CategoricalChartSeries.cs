using System.Globalization;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// One series of a categorical chart (bar, column or line) with its labels and formatting.
    /// </summary>
    public class CategoricalChartSeries
    {
        public CategoricalChartSeries()
        {
            ValueType = ChartValueType.PercentageOfTotal;
            // This must match the Value property of CategoricalChartDataItem for the chart binding
            // to resolve.
            ValueMemberPath = "Value";
        }

        public string SeriesLabel { get; set; }

        public ChartType Type { get; set; }

        public ChartValueType ValueType { get; set; }

        public CategoricalChartDataCollection Source { get; set; }

        public string ValueMemberPath { get; private set; }

        public int Precision { get; set; }

        public CultureInfo Locale { get; set; }

        public string ValueAxisLabel { get; set; }

        public string CategoryAxisLabel { get; set; }
    }
}

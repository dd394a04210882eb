using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.InfragisticsExtensions
{
    /// <summary>
    /// One labelled value of a categorical chart.
    /// </summary>
    public class CategoricalChartDataItem
    {
        public string Label { get; set; }

        public double Value { get; set; }
    }

    /// <summary>
    /// The labelled values of a categorical chart, scaled as their value type says. Labels and
    /// values are paired by position: fewer values than labels throws, extra values are dropped.
    /// </summary>
    public class CategoricalChartDataCollection : ObservableCollection<CategoricalChartDataItem>
    {
        public CategoricalChartDataCollection(ChartValueType valuetype, IEnumerable<string> labels, IEnumerable<double> values)
        {
            ValueType = valuetype;
            var las = labels.ToArray();
            var vas = ChartValueScaling.Scale(values.ToArray(), valuetype);
            for (var i = 0; i < las.Length; ++i)
            {
                Add(new CategoricalChartDataItem { Label = las[i], Value = vas[i] });
            }
        }

        public ChartValueType ValueType { get; private set; }
    }
}

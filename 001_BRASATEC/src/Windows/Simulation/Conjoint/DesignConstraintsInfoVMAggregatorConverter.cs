/*
 * Multi-binding converter that packs the bound values into one aggregator object, picking out the
 * view model and the window by their runtime type.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    class DesignConstraintsInfoVMAggregatorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = new DesignConstraintsInfoVMAggregator();

            // Values of any other type are ignored. If a type occurs twice, the later value wins.
            // A type that is absent leaves its property null.
            foreach (var val in values)
            {
                if (val is DesignConstraintsViewModel)
                {
                    result.InfoVM = (DesignConstraintsViewModel)val;
                }
                else if (val is Window)
                {
                    result.Window = (Window)val;
                }
            }

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only: the aggregator cannot be split back into separate binding values.
            throw new NotSupportedException();
        }
    }
}

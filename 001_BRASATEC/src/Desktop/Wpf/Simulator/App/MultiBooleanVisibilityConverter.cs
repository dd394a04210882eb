/*
 * Combines several bound booleans into one Visibility, using OR unless the converter parameter is
 * "AND". With OR, any true value makes the element visible; with AND, any false value collapses
 * it. Non-boolean values are skipped, and when the array is empty or every value is unset, OR
 * gives Visible and AND gives Collapsed.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class MultiBooleanVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var andOr = (string) parameter;

            Visibility visibleResults = Visibility.Visible;
            bool negationFlag = true;
            Visibility invsibleResults = Visibility.Collapsed;

            // For example, AND over [true, false] finds the false and returns Collapsed, while OR
            // over the same values finds the true and returns Visible.
            if (andOr == "AND")
            {
                // Swap true and false return values, as this is an "AND" expression
                visibleResults = Visibility.Collapsed;
                negationFlag = false;
                invsibleResults = Visibility.Visible;
            }

            if (values.All(v => v == DependencyProperty.UnsetValue))
            {
                return visibleResults;
            }

            foreach (var t in values)
            {
                if (t is bool)
                {
                    var b = (bool) t;
                    if (b == negationFlag)
                    {
                        return visibleResults;
                    }
                }
            }

            return invsibleResults;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

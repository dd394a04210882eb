/*
 * One-way WPF binding converter that shows the size value "Academic" as "Advanced Teaching" and
 * passes every other value, including null and non-strings, through unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal class AcademicSizeConverter : IValueConverter
    {
        #region Implementation of IValueConverter

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string && (string)value == "Academic")
            {
                return "Advanced Teaching";
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only display conversion is provided, so a two-way binding that writes back through
            // this converter throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}

/*
 * Maps a pricing table type to a visibility string for XAML, showing or hiding base-price-only
 * elements depending on the converter parameter.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class TableTypeBasePriceVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed PricingTableVMType; null or any other type makes this cast
            // throw.
            PricingInfoTableViewModel.PricingTableVMType tableType = (PricingInfoTableViewModel.PricingTableVMType)(value);
            // Only the exact parameter "show" shows elements for BasePrice tables; any other
            // parameter, null included, inverts the result, so BasePrice gives Collapsed and other
            // types give Visible.
            bool forVisiblity = (parameter as String == "show") ? true : false;

            if (tableType == PricingInfoTableViewModel.PricingTableVMType.BasePrice)
            {
                if (!forVisiblity)
                    return "Collapsed";
                else
                    return "Visible";
            }
            else
            {
                if (!forVisiblity)
                    return "Visible";
                else
                    return "Collapsed";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Picks a pricing table's background brush: the Gray_5 application resource for a base price table
 * and white for every other type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class TableTypeColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            SolidColorBrush returnBrush;
            // The value must be a PricingInfoTableViewModel; null or another type leaves tableVm
            // null, and reading Type below then throws.
            PricingInfoTableViewModel tableVm = (value as PricingInfoTableViewModel);
            if (tableVm.Type == PricingInfoTableViewModel.PricingTableVMType.BasePrice)
                returnBrush = (SolidColorBrush)SimulatorApp.Current.FindResource("BRASATEC_Brush_Gray_5");
            else 
                returnBrush = (SolidColorBrush)SimulatorApp.Current.FindResource("BRASATEC_Brush_White");
                
            return returnBrush;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

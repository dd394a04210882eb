/*
 * Supplies a pricing table's tooltip text from its view model's type, for display only.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class TableTypeToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a PricingInfoTableViewModel, or reading Type throws. Only Cost
            // gets the cost message; every other type, base price included, gets the incremental
            // price text.
            PricingInfoTableViewModel.PricingTableVMType tableType = (value as PricingInfoTableViewModel).Type;
            if (tableType == PricingInfoTableViewModel.PricingTableVMType.Cost)
                return "This table contains cost information";
            else
                return "This table contains incremental price information";
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

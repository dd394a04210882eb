/*
 * Binding converter between an `ObservableCollection` of `ProhibitionRowItem` and a plain object
 * array. It copies the items in order in each direction.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    class ObjectArrayToProhibitionRowItemCollectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must be that collection; null or any other type throws here.
            return ((ObservableCollection<ProhibitionRowItem>)value).ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var collection = new ObservableCollection<ProhibitionRowItem>();
            // A null array gives an empty collection. Each element must be a `ProhibitionRowItem`,
            // or the foreach cast throws.
            if (value != null)
            {
                foreach (ProhibitionRowItem l_item in (Object[])value)
                {
                    collection.Add(l_item);
                }
            }
            return collection;
        }
    }
}

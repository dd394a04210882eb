/*
 * Picks one of three bound values as the selected tab. It returns value[4] when value[1] is a true
 * bool, value[2] when the recent project array is null or empty, and value[3] otherwise.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  [ExcludeFromCodeCoverage]
  class InitialSelectedTabConverter : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      bool isChangeTab;
      // A non-bool value[1] is treated like false.
      if (value[1] is bool && (isChangeTab = (bool)value[1]))
        return value[4];

      var projects = value[0] as RecentProjectInfo[];
      if ((projects != null && projects .Length == 0) || (projects == null))
        return value[2];

      return value[3];
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

  }
}

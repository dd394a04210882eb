using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows.Data;
using BRASATEC.Desktop.Wpf.NotificationBanners;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  /// <summary>
  /// Makes the parameter of <see cref="NotificationBannersViewModel.ActionCommand"/> from the banner's ID and the text
  /// of the picked action, bound in that order.
  /// </summary>
  [ExcludeFromCodeCoverage]
  class NotificationBannerActionConverter : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
    {
      return new NotificationBannerActionParameters { ID = value[0] as string, Action = value[1] as string };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}

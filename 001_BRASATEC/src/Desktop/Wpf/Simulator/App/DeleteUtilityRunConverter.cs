/*
 * Packs two bound values, a utility run summary and the ribbon window, into a
 * DeleteUtilityRunInfo. The casts throw if the values are of other types.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  [ExcludeFromCodeCoverage]
  class DeleteUtilityRunConverter : IMultiValueConverter
  {
    public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return new ProjectViewModel.DeleteUtilityRunInfo
      {
        RunInfo = (ProjectViewModel.UtilityRunSummaryInfo)value[0],
        Window = (Infragistics.Windows.Ribbon.XamRibbonWindow)value[1]
      };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

  }
}

using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;
using Infragistics.Windows.DockManager;
using BRASATEC.Desktop.Wpf.InfragisticsExtensions;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  /// <summary>
  /// Names the document tab of a scenario for DeleteScenarioCommand: the bindings supply the dock
  /// manager first and the scenario's ID second.
  /// </summary>
  [ExcludeFromCodeCoverage]
  class XamDockManagerSelectedTabInfoConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return new XamDockManagerSelectedTabInfo
      {
        DockManager = values[0] as XamDockManager,
        ID = values[1] as string
      };
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}

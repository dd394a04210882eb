/*
 * Returns "Visible" or "Collapsed" as a string, depending on whether a numeric value falls inside
 * a range given in the converter parameter.
 */
using BRASATEC.Extensions.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  [ExcludeFromCodeCoverage]
  class CountVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // The parameter must have the form "min|max|show"; fewer than three parts throws.
      var args = ((string)parameter).Split(new[] { '|' });
      // An unparsable min falls back to 0 and an unparsable max to 100.
      double minCount = args[0].ToDoubleOrDefault(0);
      double maxCount = args[1].ToDoubleOrDefault(100);
      bool showCase = args[2] == "show"; //conveys if this value set is collapsed or visible when in the min/max values
      var count = System.Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture);

      System.Diagnostics.Trace.WriteLine($"CountVisibilityConverter {count},{parameter as string},{value}");

      bool isInRange = count >= minCount && count <= maxCount;

      // For example, with "0|10|show" and a count of 5, both flags are true, so the XOR is false
      // and the result is "Visible". Any third part other than "show" inverts this.
      if (showCase ^ isInRange)
        return "Collapsed";
      else
        return "Visible";
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

  }
}

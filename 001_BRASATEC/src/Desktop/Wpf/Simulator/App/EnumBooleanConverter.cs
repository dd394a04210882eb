/*
 * Lets a boolean, such as a radio button's checked state, bind to an enum property, with the enum
 * member's name as the converter parameter. Convert reports whether the bound value equals that
 * member; ConvertBack maps checked to that member and unchecked to the enum's zero value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class EnumBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targettype, object parameter, CultureInfo culture)
        {
            // null value will throw an exception so test it now
            string strParameter = parameter as string;
            if (strParameter == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // Values with no named member, such as an integer cast to the enum, give UnsetValue so
            // the binding falls back instead of parsing the parameter.
            if (!Enum.IsDefined(value.GetType(), value))
            {
                return DependencyProperty.UnsetValue;
            }

            return Enum.Parse(value.GetType(), strParameter).Equals(value);
        }

        public object ConvertBack(object value, Type targettype, object parameter, CultureInfo culture)
        {
            bool checkstate = (bool) value;
            string strParameter = parameter as string;
            if (checkstate && strParameter != null)
            {
                return Enum.Parse(targettype, strParameter);
            }

            // If the target type cannot parse "0", the exception is caught and the binding gets
            // UnsetValue.
            if (strParameter == null || !checkstate)
            {
                try
                {
                    return Enum.Parse(targettype, "0");
                }
                catch (Exception)
                {
                    return DependencyProperty.UnsetValue;
                }
            }

            return DependencyProperty.UnsetValue;
        }
    }
}

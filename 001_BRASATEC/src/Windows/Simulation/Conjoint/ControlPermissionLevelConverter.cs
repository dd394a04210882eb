/*
 * WPF binding converters that turn bound values into visibility, a selected tab, a command
 * argument or a permission flag. The four permission converters share one gate: they check
 * permissions only when the value is an ISimulatorPermissions and, if it is a
 * SimulatorPermissionsManager, its IsClientMode is true; otherwise each returns its own fixed
 * default. Permission names come from the converter parameter as a comma-separated list. Every
 * ConvertBack throws NotSupportedException, so these bindings work one way only.
 */
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Extensions.Core;
using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    internal class CountVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string[] arr = ((string)parameter).Split('|');
            double min = arr[0].ToDoubleOrDefault(0);
            double max = arr[1].ToDoubleOrDefault(100);
            // Any mode text other than exactly "show" selects hide-in-range behaviour.
            bool show = arr[2] == "show";
            double count = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);

            Trace.WriteLine($"CountVisibilityConverter {count},{parameter as string},{value}");

            // Both bounds are inclusive, so count 5 with "1|5|show" counts as in range.
            bool inRange = count <= max && count >= min;

            // XOR picks the result: with "1|5|show", count 3 gives Visible and count 7 gives
            // Collapsed; with "1|5|hide", count 3 gives Collapsed and count 7 gives Visible. The
            // result is a string, not a Visibility value.
            return show ^ inRange ? "Collapsed" : "Visible";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class InitialSelectedTabConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // A true flag in value[1] wins over everything and returns value[4]; value[2] to
            // value[4] are the candidate results.
            if ((value[1] is bool isLocal) && isLocal)
            {
                return value[4];
            }
            else if (value[0] is RecentProjectInfo[] latestProjects && (latestProjects == null || latestProjects.Length == 0))
            {
                return value[2];
            }
            else
            {
                return value[3];
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class DeleteUtilityRunConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // Direct casts mean both bound values must be present and of these exact types, or an
            // InvalidCastException is thrown.
            return new ProjectViewModel.DeleteUtilityRunInfo()
            {
                RunInfo = (ProjectViewModel.UtilityRunSummaryInfo)value[0],
                Window = (Infragistics.Windows.Ribbon.XamRibbonWindow)value[1]
            };
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class MultiPermissionOrVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISimulatorPermissions permissions)
            {
                var show = true;
                // Only the manager type can switch checking off; any other ISimulatorPermissions
                // is always checked.
                if (permissions is SimulatorPermissionsManager r)
                {
                    show = r.IsClientMode;
                }
                if (show == true)
                {
                    // Names are not trimmed, so each piece between commas goes to FromString
                    // exactly as written.
                    var names = (parameter as string).Split(',');
                    // Visible when at least one listed permission has Item1 true.
                    return names.Select(s => s.FromString<SimulatorPermission>()).ToList().Any(p => permissions[p].Item1)
                         ? Visibility.Visible
                         : Visibility.Collapsed;
                }
            }

            // Reached when the value is not a permissions object or client mode is off.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class MultiPermissionAndVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISimulatorPermissions permissions)
            {
                var show = true;
                if (permissions is SimulatorPermissionsManager r)
                {
                    show = r.IsClientMode;
                }
                if (show == true)
                {
                    var names = (parameter as string).Split(',');
                    // Visible only when every listed permission has Item1 true; Split always
                    // yields at least one name, so the list is never empty.
                    return names.Select(s => s.FromString<SimulatorPermission>()).ToList().All(p => permissions[p].Item1)
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class PermissionBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISimulatorPermissions permissions)
            {
                var show = true;
                if (permissions is SimulatorPermissionsManager r)
                {
                    show = r.IsClientMode;
                }
                if (show == true)
                {
                    var names = (parameter as string).Split(',');
                    foreach (var name in names.Select(s => s.FromString<SimulatorPermission>()).ToList())
                    {
                        // Stops at the first granted permission; later names are not checked.
                        if (permissions[name].Item1)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            // With no permissions object or client mode off, the result is true.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class MultiPermissionInverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISimulatorPermissions permissions)
            {
                var show = true;
                if (permissions is SimulatorPermissionsManager r)
                {
                    show = r.IsClientMode;
                }
                if (show == true)
                {
                    var names = (parameter as string).Split(',');
                    foreach (var name in names.Select(s => s.FromString<SimulatorPermission>()).ToList())
                    {
                        // Inverse of the Or converter: any granted permission collapses the
                        // element.
                        if (permissions[name].Item1)
                        {
                            return Visibility.Collapsed;
                        }
                    }
                    return Visibility.Visible;
                }
            }

            // Unlike the other permission converters, this default is Collapsed, so the element is
            // hidden whenever client mode is off or the value is not a permissions object.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Lets XAML hide or disable a control by permission: three attached flags on any UIElement each
 * trigger one shared callback that recomputes the element's Visibility and IsEnabled from all
 * three. Two converters turn an ISimulatorPermissions object, bound as the value, and a
 * SimulatorPermission name, given as the converter parameter, into the bool a Show or Edit binding
 * expects, reading that permission's ClientMode or ServerMode flag.
 */
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Extensions.Core;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ControlPermissionLevels
    {
        public static readonly DependencyProperty ShowProperty = DependencyProperty.RegisterAttached("Show", typeof(bool), typeof(ControlPermissionLevels), new PropertyMetadata(true, Permission_Callback));
        public static readonly DependencyProperty EditProperty = DependencyProperty.RegisterAttached("Edit", typeof(bool), typeof(ControlPermissionLevels), new PropertyMetadata(true, Permission_Callback));
        public static readonly DependencyProperty EnableOnReadOnlyProperty = DependencyProperty.RegisterAttached("EnableOnReadOnly", typeof(bool), typeof(ControlPermissionLevels), new PropertyMetadata(false, Permission_Callback));

        public static void SetShow(UIElement element, bool value)
        {
            element.SetValue(ShowProperty, value);
        }
        public static bool GetShow(UIElement element)
        {
            return (bool)element.GetValue(ShowProperty);
        }

        public static void SetEdit(UIElement element, bool value)
        {
            element.SetValue(EditProperty, value);
        }
        public static bool GetEdit(UIElement element)
        {
            return (bool)element.GetValue(EditProperty);
        }

        public static void SetEnableOnReadOnly(UIElement element, bool value)
        {
            element.SetValue(EnableOnReadOnlyProperty, value);
        }
        public static bool GetEnableOnReadOnly(UIElement element)
        {
            return (bool)element.GetValue(EnableOnReadOnlyProperty);
        }

        /// <summary>
        /// Runs only when one of the three flags changes, so an element whose flags are never set
        /// keeps its own Visibility and IsEnabled. It reads all three again, so the result does not
        /// depend on which flag changed.
        /// </summary>
        private static void Permission_Callback(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)source;
            bool show = GetShow(element);
            bool edit = GetEdit(element);
            bool enableOnRo = GetEnableOnReadOnly(element);
            element.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            // EnableOnReadOnly keeps a control usable without edit rights: Edit false with
            // EnableOnReadOnly true still gives an enabled control.
            element.IsEnabled = edit || enableOnRo;
        }
    }

    internal class ShowPermissionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ISimulatorPermissions permissions)
            {
                var show = true;
                // Only a SimulatorPermissionsManager that is not in client mode skips the lookup;
                // any other permissions object is always looked up.
                if (permissions is SimulatorPermissionsManager r)
                {
                    show = r.IsClientMode;
                }

                if (show == true)
                {
                    var name = parameter as string;
                    // The parameter must name a SimulatorPermission exactly. Enum.Parse throws on
                    // a null, missing or misspelled name, and the dictionary indexer throws when
                    // the permission has no entry.
                    var permissionLevel = name.FromString<SimulatorPermission>();
                    return permissions[permissionLevel].Item1;
                }
            }

            // A value that is not a permissions object, or a manager outside client mode, shows
            // the control.
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal class EditPermissionConverter : IValueConverter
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
                    var name = parameter as string;
                    var permissionLevel = name.FromString<SimulatorPermission>();
                    // Item2 is the tuple's ServerMode flag; the rest of this method matches
                    // ShowPermissionConverter.
                    return permissions[permissionLevel].Item2;
                }
            }

            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

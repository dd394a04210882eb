/*
 * Provides WPF converters for view bindings. LicensePermissionVisibilityConverter reads a
 * comma-separated parameter. Bracketed tokens are license checks against the global license
 * manager, and the other tokens are simulator permission names checked against an
 * ISimulatorPermissions value in the binding. A failed license check collapses the element, and in
 * client mode the element is visible only if at least one named permission is granted.
 * WindowAndProjectConverter bundles a window and a project view model into a single
 * WindowAndProjectObject. All ConvertBack methods throw, so these converters only work in one-way
 * bindings.
 */
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Extensions.Core;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// converter that takes the current license and returns if visible or not based on permissions 
    /// </summary>
    [ExcludeFromCodeCoverage]
    class LicensePermissionVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A single-value binding reuses the multi-value logic by wrapping the value in a
            // one-element array.
            return this.Convert(new object[] { value }, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            ISimulatorPermissions permissions = null;
            ProjectViewModel model = null;
            // Values are matched by type, and a later value of the same type replaces an earlier
            // one.
            foreach (var val in values) if (val is ISimulatorPermissions p) permissions = p; else if (val is ProjectViewModel pmod) model = pmod;
            // With "[HasSimLicense],Export", the license flag is "[HasSimLicense]" and the
            // remaining token "Export" is treated as a permission name.
            string[] components = (parameter as string).Split(',');
            string[] licenseflags = components.Where(f => f.StartsWith("[") && f.EndsWith("]")).ToArray();
            var vis = Visibility.Visible;
            bool isuserloggedin = GlobalApplicationProperties.LicenseManager.IsUserSignedIn;
            bool haslicense = isuserloggedin && GlobalApplicationProperties.LicenseManager.IsProductLicensed(Desktop.Licensing.LicenseManager.ProductCode.PC);
            bool hasclientsimbuilder = isuserloggedin && GlobalApplicationProperties.LicenseManager.IsProductLicensed(Desktop.Licensing.LicenseManager.ProductCode.Client);
            int clientlicenselevel = 0;
            // A signed-in PC license supplies the level from the license manager. Otherwise, a
            // SimulatorArchive project supplies it through client license verification, and in all
            // other cases it stays 0, which fails both size checks.
            if (isuserloggedin && haslicense)
                clientlicenselevel = GlobalApplicationProperties.LicenseManager.GetLicenseLimit(ProductCode.PC, LicenseComponent.Simulator);
            else if (model?.Project is SimulatorArchive simproj)
                clientlicenselevel = ClientSimulatorLicensingHelpers.VerifyClientLicense(simproj);
            foreach (string flag in licenseflags)
            {
                switch (flag)
                {
                    case "[IsUserSignedIn]":
                        // continue moves on to the next flag, so only a failed check reaches the
                        // Collapsed assignment. Flags are combined with AND, and an unknown
                        // bracketed token is ignored.
                        if (isuserloggedin) continue;
                        else vis = Visibility.Collapsed;
                        break;
                    case "[HasSimLicense]":
                        if (isuserloggedin && haslicense) continue;
                        else vis = Visibility.Collapsed;
                        break;
                    case "[HasClientSimBuilderLicense]":
                        if (isuserloggedin && hasclientsimbuilder) continue;
                        else vis = Visibility.Collapsed;
                        break;
                    case "[HasAdvancedSize]":
                        // Levels 4, 2 and 3 count as advanced, and this check also requires
                        // sign-in.
                        if (isuserloggedin && clientlicenselevel.IsOneOf(4, 2, 3)) continue;
                        else vis = Visibility.Collapsed;
                        break;
                    case "[HasAcademicSize]":
                        // Levels 2 and 3 count as academic, and unlike the advanced check this one
                        // does not require sign-in.
                        if (clientlicenselevel.IsOneOf(2, 3)) continue;
                        else vis = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }
            }
            if (permissions != null)
            {
                bool limitpermissions = true;
                // Only a SimulatorPermissionsManager can turn permission limiting off. Any other
                // ISimulatorPermissions implementation is always limited.
                if (permissions is SimulatorPermissionsManager manager) limitpermissions = manager.IsClientMode;
                if (limitpermissions == true)
                {
                    var perms = components.Where(f => !licenseflags.Contains(f)).ToArray().Select(s => s.FromString<SimulatorPermission>()).ToList();
                    // Permissions are combined with OR: a single granted permission makes the
                    // element visible. With no permission names in the parameter, v stays
                    // Collapsed.
                    Visibility v = Visibility.Collapsed;
                    foreach (var p in perms)
                    {
                        if (permissions[p].Item1 == true) v = Visibility.Visible;
                    }
                    // The permission result is used only when every license flag passed, so a
                    // collapsed license result is never overridden.
                    if (vis == Visibility.Visible)
                    {
                        return v;
                    }
                }
            }
            return vis;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// temporary object to pass data
    /// </summary>
    [ExcludeFromCodeCoverage]
    class WindowAndProjectObject
    {
        /// <summary>
        /// Null when no Window was among the bound values.
        /// </summary>
        public System.Windows.Window Window { get; set; }
        /// <summary>
        /// Null when no ProjectViewModel was among the bound values.
        /// </summary>
        public ProjectViewModel ProjectVM { get; set; }
    }

    /// <summary>
    /// converter that combines a window and a project view model into one object
    /// </summary>
    [ExcludeFromCodeCoverage]
    class WindowAndProjectConverter : IMultiValueConverter
    {

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            WindowAndProjectObject wndproj = new WindowAndProjectObject();
            foreach (var val in values)
            {
                // Values of other types are ignored, and a later value of a matched type replaces
                // an earlier one.
                if (val is System.Windows.Window)
                    wndproj.Window = val as System.Windows.Window;
                else if (val is ProjectViewModel)
                    wndproj.ProjectVM = val as ProjectViewModel;
            }
            return wndproj;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

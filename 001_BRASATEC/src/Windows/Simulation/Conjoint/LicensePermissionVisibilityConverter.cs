/*
 * Decides whether a control is shown from the user's sign-in and license state and, when the
 * simulator runs in client mode, from simulator permissions. The converter parameter is a
 * comma-separated list: tokens in square brackets are license checks, and every other token is
 * parsed as a SimulatorPermission. All license checks must pass, and in client mode at least one
 * listed permission must also be granted. The bound values supply the permissions object and the
 * project view model, whose archive provides the license limit when no signed-in simulator license
 * is available.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using BRASATEC.Extensions.Core;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Converter to get visibility based on license
    /// </summary>
    internal class LicensePermissionVisibilityConverter : IValueConverter, IMultiValueConverter
    {
        /// <summary>
        /// Convert license permission to individual visibility
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Wraps the single value in a one-element array so single and multi bindings share the
            // same logic.
            return Convert(new[] { value }, targetType, parameter, culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Convert license permission to combined visibility
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            Analysis.Simulation.Conjoint.ISimulatorPermissions simulatorPermissions = null;
            ProjectViewModel projectViewModel = null;

            // Picks out the permissions object and the project view model by type, in any order;
            // if several of one type are bound, the last one wins, and other values are ignored.
            foreach (object t in values)
            {
                if (t is Analysis.Simulation.Conjoint.ISimulatorPermissions simulatorPermissions1)
                {
                    simulatorPermissions = simulatorPermissions1;
                    continue;
                }

                if (t is ProjectViewModel projectViewModel1)
                {
                    projectViewModel = projectViewModel1;
                }
            }

            //Get just license flags 
            string[] flags = (parameter as string).Split(',');
            // The parameter must be a non-null string. Tokens are not trimmed, so "
            // [IsUserSignedIn]" with a leading space is not a license flag and goes to permission
            // parsing instead.
            string[] licenseflags = flags.Where(f => f.StartsWith("[") && f.EndsWith("]")).ToArray();

            var visibleToAll = Visibility.Visible;
            //get flags
            var isUserSignedIn = GlobalApplicationProperties.LicenseManager.IsUserSignedIn;

            var hasSimulatorLicense = isUserSignedIn && GlobalApplicationProperties.LicenseManager.IsProductLicensed(Desktop.Licensing.LicenseManager.ProductCode.Simulator);
            var hasOAClientSimBuilderLicense = isUserSignedIn && GlobalApplicationProperties.LicenseManager.IsProductLicensed(Desktop.Licensing.LicenseManager.ProductCode.ClientSimulatorBuilder);

            // The limit stays 0 when there is neither a signed-in simulator license nor a client
            // archive, and 0 fails both size checks below.
            var licenseLimit = 0;
            if (isUserSignedIn && hasSimulatorLicense)
            {
                //** This will ALWAYS grab the most current/latest license limit **
                licenseLimit = GlobalApplicationProperties.LicenseManager.GetLicenseLimit(Desktop.Licensing.LicenseManager.ProductCode.Simulator, Desktop.Licensing.LicenseManager.LicenseComponent.Seats);
            }
            else
            {
                var arc = projectViewModel?.Project as Analysis.Simulation.Conjoint.SimulatorArchive;
                if (arc != null)
                {
                    licenseLimit = Desktop.Wpf.Simulator.App.ClientSimulatorLicensingHelpers.VerifyClientLicense(arc);
                }
            }

            // A failing check collapses the result and nothing sets it back, so the listed checks
            // combine as AND; bracketed tokens not named in the switch are ignored.
            foreach (var tf in licenseflags)
            {
                switch (tf)
                {
                    case "[IsUserSignedIn]":
                        if (!isUserSignedIn)
                        {
                            visibleToAll = Visibility.Collapsed;
                        }

                        break;
                    case "[HasSimLicense]":
                        if (isUserSignedIn)
                        {
                            if (!hasSimulatorLicense)
                            {
                                visibleToAll = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            visibleToAll = Visibility.Collapsed;
                        }

                        break;
                    case "[HasClientSimBuilderLicense]":
                        if (isUserSignedIn)
                        {
                            if (!hasOAClientSimBuilderLicense)
                            {
                                visibleToAll = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            visibleToAll = Visibility.Collapsed;
                        }

                        break;
                    // Requires sign-in and a limit of 2, 3 or 4; the academic check below does not
                    // require sign-in, so a limit taken from a client archive can satisfy it.
                    case "[HasAdvancedSize]":
                        if (!isUserSignedIn || !licenseLimit.IsOneOf(4, 2, 3))
                        {
                            visibleToAll = Visibility.Collapsed;
                        }

                        break;
                    case "[HasAcademicSize]":
                        if (!licenseLimit.IsOneOf(2, 3))
                        {
                            visibleToAll = Visibility.Collapsed;
                        }

                        break;
                }
            }

            //return that visibility, if no permissions sent down
            if (simulatorPermissions == null)
            {
                return visibleToAll;
            }

            // A SimulatorPermissionsManager outside client mode skips the permission tokens;
            // client mode and any other ISimulatorPermissions type go on to the permission check.
            var checkfilters = true;
            var simmgr = simulatorPermissions as Analysis.Simulation.Conjoint.SimulatorPermissionsManager;
            if (simmgr != null && !simmgr.IsClientMode)
            {
                //skip
                checkfilters = false;
            }

            if (!checkfilters)
            {
                return visibleToAll;
            }

            //whatever numbers are left are permission flags, and NONE of them are in the license group
            var permissionflags = flags
                .Where(f => !licenseflags.Contains(f))
                .ToArray()
                .Select(s => s.FromString<Analysis.Simulation.Conjoint.SimulatorPermission>())
                .ToList();

            // Permissions combine as OR: one granted permission is enough, and with no permission
            // tokens the result stays Collapsed. For example, "[HasSimLicense],A,B" in client mode
            // is Visible only when the license check passes and A or B has Item1 true.
            var visibilityByPermissions = Visibility.Collapsed;
            foreach (var p in permissionflags)
            {
                if (simulatorPermissions[p].Item1)
                {
                    visibilityByPermissions = Visibility.Visible;
                }
            }

            if (visibleToAll == Visibility.Visible)
            {
                return visibilityByPermissions;
            }

            return Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

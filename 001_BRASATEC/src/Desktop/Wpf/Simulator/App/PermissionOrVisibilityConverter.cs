/*
 * Turns an ISimulatorPermissions value and a comma-separated list of permission names into a
 * Visibility or a bool. Each converter parses the names with FromString, reads each permission
 * from the indexer and treats Item1 as the granted flag. Permissions are checked only in client
 * mode. A value that is not a SimulatorPermissionsManager counts as client mode, while a manager
 * with IsClientMode false skips the check. Outside that check each converter returns a fixed
 * fallback.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using System.Windows;
using System.Windows.Data;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
  /// <summary>
  /// Visible when at least one listed permission is granted.
  /// </summary>
  [ExcludeFromCodeCoverage]
  class MultiPermissionOrVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is ISimulatorPermissions permissions)
      {
        // Defaults to client mode, so permission sources other than the manager are always
        // checked.
        bool inClientMode = true;
        if (permissions is SimulatorPermissionsManager manager)
          inClientMode = manager.IsClientMode;

        if (inClientMode)
        {
          // For example, the parameter "A,B" with only B granted gives true, so the control is
          // Visible. A null parameter throws at Split.
          bool any = (parameter as string).Split(',')
            .Select(s => s.FromString<SimulatorPermission>())
            .ToList()
            .Any(p => permissions[p].Item1);

          if (any)
            return Visibility.Visible;
          else
            return Visibility.Collapsed;
        }
      }

      // Reached when the value is not a permission set or checks are off, so the control is shown.
      return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  /// <summary>
  /// Same flow as the OR converter, but it requires every permission to be granted.
  /// </summary>
  [ExcludeFromCodeCoverage]
  class MultiPermissionAndVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is ISimulatorPermissions permissions)
      {
        bool inClientMode = true;
        if (permissions is SimulatorPermissionsManager manager)
          inClientMode = manager.IsClientMode;

        if (inClientMode)
        {
          // Every listed permission must be granted for the control to be visible.
          bool all = (parameter as string).Split(',')
            .Select(s => s.FromString<SimulatorPermission>())
            .ToList()
            .All(p => permissions[p].Item1);

          if (all)
            return Visibility.Visible;
          else
            return Visibility.Collapsed;
        }
      }

      // Not in client mode, or with no permission set, the control stays visible.
      return Visibility.Visible;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }

  /// <summary>
  /// Returns the OR result as a bool, for example for IsEnabled bindings.
  /// </summary>
  [ExcludeFromCodeCoverage]
  class PermissionBooleanConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is ISimulatorPermissions permissions)
      {
        bool inClientMode = true;
        if (permissions is SimulatorPermissionsManager p)
          inClientMode = p.IsClientMode;

        if (inClientMode)
        {
          var parameters = (parameter as string).Split(',')
            .Select(s => s.FromString<SimulatorPermission>())
            .ToList();

          foreach (SimulatorPermission paremeterPermission in parameters)
          {
            //We only need one true occurence, or, return false
            if (permissions[paremeterPermission].Item1)
              return true;
          }
          // None of the listed permissions is granted. An empty-named list cannot reach here
          // without FromString accepting an empty string.
          return false;
        }
      }
      //If we are not in client mode than we need to return a bool that allows full access right?
      return true;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }

  }

  /// <summary>
  /// The inverse of the OR converter: it hides the control when any listed permission is granted.
  /// </summary>
  [ExcludeFromCodeCoverage]
  class MultiPermissionInverseVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value is ISimulatorPermissions permissions)
      {
        bool inClientMode = true;
        if (permissions is SimulatorPermissionsManager p)
          inClientMode = p.IsClientMode;

        if (inClientMode)
        {
          var parameters = (parameter as string).Split(',')
            .Select(s => s.FromString<SimulatorPermission>())
            .ToList();

          foreach (SimulatorPermission paremeterPermission in parameters)
          {
            // Stops at the first granted permission.
            if (permissions[paremeterPermission].Item1)
              return Visibility.Collapsed;
          }
          return Visibility.Visible;
        }
      }
      // Unlike the other three converters, its fallback hides the control.
      return Visibility.Collapsed;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}

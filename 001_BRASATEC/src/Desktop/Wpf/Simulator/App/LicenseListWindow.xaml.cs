/*
 * Window listing licenses by licensing mode, plus a row type that flattens each license for the
 * grid. Initialize must be called with a license manager before the window loads. On load the
 * window refreshes licenses asynchronously and builds one row per license per mode, sorted by
 * product within each mode. It then fills the grid while showing a wait cursor.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Extensions.Core;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal partial class LicenseListWindow : Window
    {
        private ILicenseManager _licenseManager;

        public LicenseListWindow()
        {
            InitializeComponent();
        }

        public void Initialize(ILicenseManager licenseManager)
        {
            _licenseManager = licenseManager;
            // The mode column is shown only when more than one licensing mode exists, so a null or
            // single-mode list collapses it.
            ModeVisibility = (_licenseManager.LicensingModes?.Count ?? 0) > 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        public Visibility ModeVisibility { get; private set; }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;

            await _licenseManager.UpdateLicensesAsync();

            var licenses = new List<LicenseInfo>();
            foreach (var mode in _licenseManager.LicensingModes)
            {
                foreach (var license in _licenseManager.GetLicensesForMode(mode).OrderBy(x => x.Product))
                {
                    licenses.Add(new LicenseInfo(license, mode));
                }
            }

            // Applies the ModeVisibility computed in Initialize to the grid's LicenseMode column
            // before the rows are bound.
            _dataGrid.FieldLayouts[0].Fields["LicenseMode"].Visibility = ModeVisibility;
            _dataGrid.DataSource = licenses;
            // The busy indicator and wait cursor are cleared only after the grid has its data.
            _busyIndicator.IsBusy = false;

            Mouse.OverrideCursor = null;
        }
    }

    [ExcludeFromCodeCoverage]
    internal class LicenseInfo
    {
        public string Product { get; private set; }
        public string Size { get; private set; }
        public System.DateTime Expiration { get; private set; }
        public string LicenseMode { get; private set; }

        public LicenseInfo(Desktop.Licensing.Abstractions.Models.License license, LicensingMode licensingMode)
        {
            Product = license.Product;
            Size = license.Size;
            Expiration = license.Expiration;
            // Keeps the mode as its description string, which is what the grid's LicenseMode
            // column shows.
            LicenseMode = licensingMode.ToDescription();
        }
    }
}

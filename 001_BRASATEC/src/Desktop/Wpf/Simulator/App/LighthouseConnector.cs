/*
 * Opens the simulator main window as a modal dialog on behalf of a host application. Connect
 * merges the app's XAML resources into the current application, publishes the passed services
 * through GlobalApplicationProperties and applies numeric styles. It then builds the window with a
 * view model over the given project and blocks in ShowDialog until the window closes. The finally
 * block removes the resources again even if setup or the window throws, but the global properties
 * stay assigned.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Licensing.LicenseManager;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    public static class LighthouseConnector
    {
        public static void Connect(
            ILicenseManager licenseManager,
            bool appMenuVisible,
            string windowtitle,
            IConjointProject project,
            ISimulatorApplicationSettings applicationSettings,
            ISimulatorConfiguration simulatorConfiguration,
            ITelemetry telemetry,
            Window parent)
        {
            var dict = new ResourceDictionary
            {
                Source = new Uri("pack://application:,,,/BRASATEC.Desktop.Wpf.Simulator.App;component/Resources/AppXamlResources.xaml")
            };

            try
            {
                // The resources are merged before MainWindow is constructed so the window can look
                // them up.
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(dict);

                GlobalApplicationProperties.LicenseManager = licenseManager;
                GlobalApplicationProperties.AppSettings = applicationSettings;
                GlobalApplicationProperties.SimulatorConfiguration = simulatorConfiguration;
                GlobalApplicationProperties.Telemetry = telemetry;

                SimulatorApp.SetNumericStylesForApplication();

                var mainwindow = new MainWindow();
                if (parent != null)
                {
                    // With a parent, the dialog is owned by the host window.
                    mainwindow.Owner = parent;
                }

                // The window state manager is optional; without one, no window state is attached.
                applicationSettings.WindowStateManager?.Attach("MainWindow", mainwindow);

                mainwindow.DataContext = ProjectViewModel.CreateFromInterface(
                    appMenuVisible, windowtitle, project, null);

                // Blocks until the window closes, so the finally block runs only afterwards.
                mainwindow.ShowDialog();
            }
            finally
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(dict);
            }
        }
    }
}

/*
 * Launches the simulator main window as a modal dialog inside a host application and reads the
 * simulator's parallelism limit from configuration. Connect merges the simulator's XAML resources
 * into the current application and stores the host's license manager, settings, configuration and
 * telemetry in GlobalApplicationProperties. It then builds a ProjectViewModel for the given
 * project and blocks in ShowDialog until the window closes, then removes the resources again.
 */
using System;
using System.Windows;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Licensing.LicenseManager;
using BRASATEC.Desktop.Wpf.Application;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;
using Settings = System.Configuration.ConfigurationManager;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    public static class LighthouseConnector
    {
        public static void Connect(ILicenseManager licenseManager, bool appMenuVisible, string windowtitle, IConjointProject project,
            ISimulatorApplicationSettings applicationSettings, ISimulatorConfiguration simulatorConfiguration, ITelemetry telemetry,
            Window parent)
        {
            // Built before the try, so the finally only removes a dictionary that was created; the
            // globals set below are not cleared when Connect returns.
            var rd = new ResourceDictionary { Source = new System.Uri("pack://application:,,,/Simulator;component/Resources/AppXamlResources.xaml") };
            try
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Add(rd);

                // These are assigned before the window exists, so bindings such as
                // LicensePermissionVisibilityConverter that read GlobalApplicationProperties find
                // them set.
                GlobalApplicationProperties.LicenseManager = licenseManager;
                GlobalApplicationProperties.AppSettings = applicationSettings;
                GlobalApplicationProperties.SimulatorConfiguration = simulatorConfiguration;
                GlobalApplicationProperties.Telemetry = telemetry;

                SimulatorApp.SetNumericStylesForApplication();

                // Launch the app
                var mw = new MainWindow();
                if (parent != null)
                {
                    mw.Owner = parent;
                }

                GlobalApplicationProperties.AppSettings.WindowStateManager?.Attach("MainWindow", mw);
                mw.ShowInTaskbar = appMenuVisible;

                // Set the data context the way we would if we opened an archive
                var projvm = ProjectViewModel.CreateFromInterface(appMenuVisible, windowtitle, project, null);
                mw.DataContext = projvm;

                mw.ShowDialog();
            }
            finally
            {
                System.Windows.Application.Current.Resources.MergedDictionaries.Remove(rd);
            }
        }

        public static void Shutdown()
        {
        }
    }

    /// <summary>
    /// Simulator configuration read from the application settings.
    /// </summary>
    public class SimulatorConfiguration : ISimulatorConfiguration
    {
        public int MaxDegreeOfParallelism { get; } = -1; // -1 = unlimited

        public SimulatorConfiguration()
        {
            int val;
            // A missing or non-integer setting keeps -1; for example, a setting of "4" yields 4.
            if (int.TryParse(Settings.AppSettings["MaxDegreeOfParallelism"], out val))
            {
                MaxDegreeOfParallelism = val;
            }
        }
    }
}

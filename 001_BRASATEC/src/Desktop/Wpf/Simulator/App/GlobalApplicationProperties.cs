/*
 * Holds process-wide static services for the simulator. LighthouseConnector.Connect assigns all
 * four before the main window opens, and code such as MostRecentProjectManager reads them from
 * here. SimulatorConfiguration starts with a default instance, and the others stay null until they
 * are set.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Licensing.LicenseManager;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    public static class GlobalApplicationProperties
    {
        public static ILicenseManager LicenseManager { get; set; }

        public static ISimulatorApplicationSettings AppSettings { get; set; }

        /// <summary>
        /// Used for accessing global application simulator options
        /// </summary>
        public static ISimulatorConfiguration SimulatorConfiguration { get; set; } = new SimulatorConfiguration();

        public static ITelemetry Telemetry { get; set; }
    }
}

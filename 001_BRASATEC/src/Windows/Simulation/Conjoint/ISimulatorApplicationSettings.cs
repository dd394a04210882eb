/*
 * Declares the settings a simulator application exposes beyond the general WPF and desktop
 * settings: recent files, startup behavior, getting-started display, telemetry choice and named
 * permission profiles.
 */
using System.Collections.Generic;
using BRASATEC.Analysis.Simulation.Conjoint;

namespace BRASATEC.Windows.Simulation.Conjoint {
    public interface ISimulatorApplicationSettings 
        : Desktop.Wpf.Application.IWPFApplicationSettings, BRASATEC.Desktop.Application.Abstractions.IApplicationSettings {
            string[] MostRecentlyUsed { get; set; }
            BRASATEC.Desktop.Application.Abstractions.StartupOption StartupOption { get; set; }
            bool ShowGettingStarted { get; set; }
            string DefaultNewProjectDirectory { get; }
            /// <summary>
            /// These dictionaries are get-only, so callers add or change entries rather than
            /// replace the collection.
            /// </summary>
            IDictionary<string, string> AdditionalSettings { get; }
            IDictionary<string, PermissionsProfile> PermissionsProfiles { get; }
            Desktop.Application.Telemetry.AllowTelemetryOption TelemetryEnabled { get; set; }
        }

}

/*
 * Declares the settings the simulator application reads and writes on top of the shared WPF and
 * application settings: recent files, startup choice, telemetry choice and keyed permission
 * profiles.
 */
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Application;
using System.Collections.Generic;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	public interface ISimulatorApplicationSettings : IWPFApplicationSettings, IApplicationSettings
	{
		string[] MostRecentlyUsed { get; set; }

		StartupOption StartupOption { get; set; }

		bool ShowGettingStarted { get; set; }

		string DefaultNewProjectDirectory { get; }

		IDictionary<string, string> AdditionalSettings { get; }
		IDictionary<string, PermissionsProfile> PermissionsProfiles { get; }

		AllowTelemetryOption TelemetryEnabled { get; set; }
	}
}

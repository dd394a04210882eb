/*
 * Exposes application-wide settings to a settings view by reading and writing straight through
 * GlobalApplicationProperties.AppSettings. Nothing is cached here, so each read shows whatever
 * AppSettings holds at that moment, and most setters raise a change notification so bindings
 * refresh. The telemetry flag stays in step across view models through the shared SystemEvents
 * aggregator: the setter publishes TelemetryChangedEvent, and each instance's constructor
 * subscription re-raises TelemetryEnabled.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using BRASATEC.Desktop.Wpf.Application;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;

namespace BRASATEC.Windows.Simulation.Conjoint
{
	internal class ApplicationSettingsViewModel : BindableBase
	{
		public ApplicationSettingsViewModel()
		{
			UsageDataMoreInfoCommand = new DelegateCommand(UsageDataMoreInfo);
			
			// The publish in the TelemetryEnabled setter also reaches this handler, so a change
			// made here raises the notification twice. A change made elsewhere arrives only
			// through this subscription.
			SystemEvents.Events.GetEvent<TelemetryChangedEvent>().Subscribe((option) =>
			{
				RaisePropertyChanged(nameof(TelemetryEnabled));
			});

		}

		public StartupOption StartupOption
		{
			get { return GlobalApplicationProperties.AppSettings.StartupOption; }
			set { GlobalApplicationProperties.AppSettings.StartupOption = value; RaisePropertyChanged(nameof(StartupOption));}
		}

		public VersionCheckOptions UpdateOption
		{
			get { return GlobalApplicationProperties.AppSettings.UpdateCheckOption; }
			set { GlobalApplicationProperties.AppSettings.UpdateCheckOption = value; RaisePropertyChanged(nameof(UpdateOption));}
		}

		public IEnumerable<CultureInfo> AvailableLocales
		{
			get
			{
				// Builds a new list of specific, region-bound cultures on every read, ordered by
				// each culture's name in its own language.
				return CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(x => x.NativeName);
			}
		}

		public CultureInfo Locale
		{
			get { return GlobalApplicationProperties.AppSettings.CurrentCulture; }
			set { GlobalApplicationProperties.AppSettings.CurrentCulture = value; RaisePropertyChanged(nameof(Locale));}
		}

		public string DefaultNewProjectDirectory
		{
			get
			{
				// don't let empty or non-existent directories, in case the user deleted them.
				if (!System.IO.Directory.Exists(GlobalApplicationProperties.AppSettings.DefaultNewProjectDirectory))
				{
					// The fallback to the Personal folder is written only when the settings object
					// is the concrete ApplicationSettings type. Otherwise the stored path is
					// returned unchanged, even if the folder does not exist.
					var localSettings = GlobalApplicationProperties.AppSettings as ApplicationSettings;
					if (localSettings != null)
					{
						localSettings.DefaultNewProjectDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
					}
				}

				return GlobalApplicationProperties.AppSettings.DefaultNewProjectDirectory;
			}
			set
			{
				((ApplicationSettings) GlobalApplicationProperties.AppSettings).DefaultNewProjectDirectory = value;
				RaisePropertyChanged(nameof(DefaultNewProjectDirectory));
			}
		}

		public bool ShowGettingStarted
		{
			get
			{
				return GlobalApplicationProperties.AppSettings.ShowGettingStarted;
			}
			set { GlobalApplicationProperties.AppSettings.ShowGettingStarted = value;
				RaisePropertyChanged(nameof(ShowGettingStarted));
			}
		}

		public bool UseDefaultScenarioEntryMethod
		{
			get
			{
				// A missing key is seeded with "Default" on the first read, so an absent setting
				// counts as the default entry method and is stored that way. Any stored value
				// other than "Default", such as "LevelValuesOnly", reads as false.
				if (!GlobalApplicationProperties.AppSettings.AdditionalSettings.ContainsKey("ScenarioEntryMethod"))
				{
					GlobalApplicationProperties.AppSettings.AdditionalSettings["ScenarioEntryMethod"] = "Default";
				}
				return GlobalApplicationProperties.AppSettings.AdditionalSettings["ScenarioEntryMethod"] == "Default";
			}
			set
			{
				GlobalApplicationProperties.AppSettings.AdditionalSettings["ScenarioEntryMethod"] = value ? "Default" : "LevelValuesOnly";
			}
		}

		public bool TelemetryEnabled
		{
			get { return GlobalApplicationProperties.AppSettings.TelemetryEnabled == AllowTelemetryOption.AllowTelemetry; }
			set
			{
				// Maps the bool onto the two AllowTelemetryOption values and publishes the value
				// just stored, so listeners see exactly what was saved.
				GlobalApplicationProperties.AppSettings.TelemetryEnabled = value ? AllowTelemetryOption.AllowTelemetry : AllowTelemetryOption.DoNotAllowTelemetry; 
				RaisePropertyChanged(nameof(TelemetryEnabled));
				SystemEvents.Events.GetEvent<TelemetryChangedEvent>().Publish(GlobalApplicationProperties.AppSettings.TelemetryEnabled);
			}
		}

		public DelegateCommand UsageDataMoreInfoCommand { get; private set; }

		public void UsageDataMoreInfo()
		{
			Process.Start("https://software.example/usagedata");
		}
	}
}

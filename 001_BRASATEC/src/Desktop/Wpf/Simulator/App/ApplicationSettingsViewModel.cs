/*
 * Exposes application settings to a settings view, reading and writing each value through
 * GlobalApplicationProperties.AppSettings and raising change notifications. Feature flags are
 * wrapped in per-flag view models at construction, and each state change is written as an override
 * at once while FeatureFlagRestartRequired records that a restart is needed. Telemetry changes are
 * published on TelemetryChangedEvent, which this class also subscribes to, so the toggle follows
 * changes made elsewhere. Some getters write defaults into the settings when a value is missing.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using BRASATEC.Desktop.Application.Abstractions;
using BRASATEC.Desktop.Application.Telemetry;
using BRASATEC.Desktop.Wpf.Core;
using BRASATEC.Shared.FeatureFlags;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal class ApplicationSettingsViewModel : BindableBase
    {
        public ObservableCollection<FeatureFlagSettingViewModel> FeatureFlagSettings { get; } = new ObservableCollection<FeatureFlagSettingViewModel>();

        public ApplicationSettingsViewModel()
        {
            UsageDataMoreInfoCommand = new DelegateCommand(UsageDataMoreInfo);
            SystemEvents.Events.GetEvent<TelemetryChangedEvent>()
                .Subscribe(option => RaisePropertyChanged(nameof(TelemetryEnabled)));
            LoadFeatureFlagSettings();
        }

        /// <summary>
        /// Raises no change notification; the collection is filled only in the constructor, so the
        /// value is fixed before the view binds.
        /// </summary>
        public bool HasFeatureFlagSettings => FeatureFlagSettings.Count > 0;

        private bool _featureFlagRestartRequired;

        public bool FeatureFlagRestartRequired
        {
            get => _featureFlagRestartRequired;
            private set => SetProperty(ref _featureFlagRestartRequired, value);
        }

        private void LoadFeatureFlagSettings()
        {
            bool isDeveloperMode = FeatureFlags.Current.IsDeveloperBuild;

            foreach (var flag in FeatureFlags.VisibleFlags)
            {
                // Each setting starts from the flag's current override and knows whether this is a
                // developer build.
                var setting = new FeatureFlagSettingViewModel(flag, FeatureFlags.GetOverride(flag.Key), isDeveloperMode);
                setting.PropertyChanged += (_, e) =>
                {
                    if (e.PropertyName == nameof(FeatureFlagSettingViewModel.State))
                    {
                        FeatureFlags.SetOverride(setting.Key, setting.State);
                        // Uses |= so the value stays true once any change reports HasChanged, even
                        // if a later change reports false.
                        FeatureFlagRestartRequired |= setting.HasChanged;
                    }
                };
                FeatureFlagSettings.Add(setting);
            }
        }

        public StartupOption StartupOption
        {
            get => GlobalApplicationProperties.AppSettings.StartupOption;
            set
            {
                GlobalApplicationProperties.AppSettings.StartupOption = value;
                RaisePropertyChanged(nameof(StartupOption));
            }
        }

        public VersionCheckOptions UpdateOption {
            get => GlobalApplicationProperties.AppSettings.UpdateCheckOption;
            set
            {
                GlobalApplicationProperties.AppSettings.UpdateCheckOption = value;
                RaisePropertyChanged(nameof(UpdateOption));
            }
        }

        /// <summary>
        /// Builds a fresh query over all specific cultures on every read, sorted by native name.
        /// </summary>
        public IEnumerable<CultureInfo> AvailableLocales =>
            CultureInfo.GetCultures(CultureTypes.SpecificCultures).OrderBy(x => x.NativeName);

        public CultureInfo Locale
        {
            get => GlobalApplicationProperties.AppSettings.CurrentCulture;
            set
            {
                GlobalApplicationProperties.AppSettings.CurrentCulture = value;
                // Numeric styles are reapplied after the new culture is stored.
                SimulatorApp.SetNumericStylesForApplication();
                RaisePropertyChanged(nameof(Locale));
            }
        }

        public string DefaultNewProjectDirectory
        {
            get
            {
                // If the stored directory no longer exists, the getter resets it to the Personal
                // folder, but only when the settings object is an ApplicationSettings; otherwise
                // the missing path is returned unchanged.
                if (!Directory.Exists(GlobalApplicationProperties.AppSettings.DefaultNewProjectDirectory))
                    if (GlobalApplicationProperties.AppSettings is ApplicationSettings settings)
                        settings.DefaultNewProjectDirectory =
                            Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                return GlobalApplicationProperties.AppSettings.DefaultNewProjectDirectory;
            }
            // Requires AppSettings to be an ApplicationSettings; the cast throws
            // InvalidCastException otherwise.
            set
            {
                ((ApplicationSettings)GlobalApplicationProperties.AppSettings).DefaultNewProjectDirectory = value;
                RaisePropertyChanged(nameof(DefaultNewProjectDirectory));
            }
        }

        public bool ShowGettingStarted
        {
            get => GlobalApplicationProperties.AppSettings.ShowGettingStarted;
            set
            {
                GlobalApplicationProperties.AppSettings.ShowGettingStarted = value;
                RaisePropertyChanged(nameof(ShowGettingStarted));
            }
        }

        public bool UseDefaultScenarioEntryMethod
        {
            get
            {
                // A missing key is written as "Default" on first read; any stored value other than
                // "Default" reads as false.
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
            get => GlobalApplicationProperties.AppSettings.TelemetryEnabled == AllowTelemetryOption.Yes;
            set
            {
                GlobalApplicationProperties.AppSettings.TelemetryEnabled = value
                    ? AllowTelemetryOption.Yes
                    : AllowTelemetryOption.No;
                RaisePropertyChanged(nameof(TelemetryEnabled));
                // Published after the local notification so every subscriber, including this
                // class's own, sees the new option.
                SystemEvents.Events.GetEvent<TelemetryChangedEvent>().Publish(GlobalApplicationProperties.AppSettings.TelemetryEnabled);
            }
        }

        public DelegateCommand UsageDataMoreInfoCommand { get; private set; }

        /// <summary>
        /// Opens the usage-data information page through the shell's default handler.
        /// </summary>
        public void UsageDataMoreInfo()
        {
            System.Diagnostics.Process.Start("https://fabrikam.example/usagedata");
        }
    }
}

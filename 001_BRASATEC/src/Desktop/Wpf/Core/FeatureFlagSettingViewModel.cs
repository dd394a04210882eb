using BRASATEC.Shared.FeatureFlags;
using Prism.Mvvm;

namespace BRASATEC.Desktop.Wpf.Core
{
    /// <summary>
    /// One feature flag in the settings: the user's override of it (null keeps the flag's
    /// default) and whether that override differs from the one the application started with.
    /// </summary>
    public class FeatureFlagSettingViewModel : BindableBase
    {
        private readonly bool? _initialState;
        private bool? _state;

        public FeatureFlagSettingViewModel(FeatureFlagDefinition flag, bool? overrideState, bool isDeveloperMode)
        {
            Key = flag.Key;
            Label = flag.Label;
            DefaultValue = flag.DefaultValue;
            IsDeveloperMode = isDeveloperMode;
            _initialState = overrideState;
            _state = overrideState;
        }

        public string Key { get; }

        public string Label { get; }

        /// <summary>
        /// The state of the flag when it is not overridden.
        /// </summary>
        public bool DefaultValue { get; }

        /// <summary>
        /// Whether the application is a developer build.
        /// </summary>
        public bool IsDeveloperMode { get; }

        /// <summary>
        /// The user's override; null for none.
        /// </summary>
        public bool? State
        {
            get => _state;
            set
            {
                if (SetProperty(ref _state, value))
                    RaisePropertyChanged(nameof(HasChanged));
            }
        }

        /// <summary>
        /// Whether the override differs from the one the application started with, so that a
        /// restart is needed for it to take effect.
        /// </summary>
        public bool HasChanged => _state != _initialState;
    }
}

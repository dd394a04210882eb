namespace BRASATEC.Shared.FeatureFlags
{
    /// <summary>
    /// A feature that can be switched on or off without a new build.
    /// </summary>
    public class FeatureFlagDefinition
    {
        public FeatureFlagDefinition(string key, string label, bool defaultValue, bool isVisible = true)
        {
            Key = key;
            Label = label;
            DefaultValue = defaultValue;
            IsVisible = isVisible;
        }

        /// <summary>
        /// The name the flag is stored and configured under.
        /// </summary>
        public string Key { get; }

        /// <summary>
        /// The text shown for the flag in the settings.
        /// </summary>
        public string Label { get; }

        /// <summary>
        /// The state when neither the configuration nor the user overrides it.
        /// </summary>
        public bool DefaultValue { get; }

        /// <summary>
        /// Whether the user sees the flag in the settings.
        /// </summary>
        public bool IsVisible { get; }
    }
}

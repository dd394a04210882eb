namespace BRASATEC.Shared.FeatureFlags
{
    /// <summary>
    /// Keeps the states the user chose for feature flags.
    /// </summary>
    public interface IFeatureFlagOverrideStore
    {
        /// <summary>
        /// The user's state for the flag, or null when the user has not set one.
        /// </summary>
        bool? GetOverride(string key);

        /// <summary>
        /// Sets the user's state for the flag; null removes it.
        /// </summary>
        void SetOverride(string key, bool? state);
    }
}

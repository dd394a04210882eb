using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BRASATEC.Shared.FeatureFlags
{
    /// <summary>
    /// The application's feature flags and the user's overrides of them. Initialize is called
    /// once at start-up; until then no override is known.
    /// </summary>
    public sealed class FeatureFlags
    {
        /// <summary>
        /// The flags this build declares.
        /// </summary>
        private static readonly FeatureFlagDefinition[] Definitions = new FeatureFlagDefinition[0];

        private readonly IFeatureFlagOverrideStore _overrides;

        private FeatureFlags(IFeatureFlagOverrideStore overrides)
        {
            _overrides = overrides;
        }

        /// <summary>
        /// The flags set up by the last call of Initialize.
        /// </summary>
        public static FeatureFlags Current { get; private set; } = new FeatureFlags(null);

        /// <summary>
        /// A developer build (Debug configuration) may change every visible flag.
        /// </summary>
        public bool IsDeveloperBuild
        {
            get
            {
#if DEBUG
                return true;
#else
                return false;
#endif
            }
        }

        /// <summary>
        /// The flags the user may see and change in the settings.
        /// </summary>
        public static IEnumerable<FeatureFlagDefinition> VisibleFlags => Definitions.Where(d => d.IsVisible);

        /// <summary>
        /// Sets up the flags with the store of the user's overrides. The reader of the
        /// application's configured settings and the announcement of flag changes serve the
        /// declared flags; this build declares none, so neither is used.
        /// </summary>
        public static void Initialize(IFeatureFlagOverrideStore overrides, Func<string, string> readSetting, bool popupEnabled)
        {
            Current = new FeatureFlags(overrides);
        }

        /// <summary>
        /// The user's override of the flag, or null when there is none.
        /// </summary>
        public static bool? GetOverride(string key)
        {
            return Current._overrides?.GetOverride(key);
        }

        /// <summary>
        /// Stores the user's override of the flag; null removes it.
        /// </summary>
        public static void SetOverride(string key, bool? state)
        {
            if (Current._overrides == null)
                throw new InvalidOperationException("Feature flags are not initialized.");
            Current._overrides.SetOverride(key, state);
        }

        /// <summary>
        /// The per-user file the overrides are kept in.
        /// </summary>
        public static string GetDefaultOverrideFilePath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BRASATEC", "FeatureFlags.json");
        }
    }
}

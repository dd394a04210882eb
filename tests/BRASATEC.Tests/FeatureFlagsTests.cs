using System;
using System.IO;
using BRASATEC.Shared.FeatureFlags;
using Xunit;

namespace BRASATEC.Tests
{
    public class FeatureFlagsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "brasatec-flags-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        [Fact]
        public void OverridesAreReadFromTheJsonFileTheAppStartsWith()
        {
            Directory.CreateDirectory(_folder);
            string file = Path.Combine(_folder, "FeatureFlags.json");
            File.WriteAllText(file, "{\"NewReports\":true,\"LegacyGrid\":false}");

            FeatureFlags.Initialize(new JsonFileFeatureFlagOverrideStore(file), key => null, false);

            Assert.True(FeatureFlags.GetOverride("NewReports"));
            Assert.False(FeatureFlags.GetOverride("LegacyGrid"));
            Assert.Null(FeatureFlags.GetOverride("Unknown"));
        }

        [Fact]
        public void AnOverrideSetInTheSettingsIsWrittenToTheFileAndClearedByNull()
        {
            string file = Path.Combine(_folder, "sub", "FeatureFlags.json");
            FeatureFlags.Initialize(new JsonFileFeatureFlagOverrideStore(file), key => null, false);

            FeatureFlags.SetOverride("NewReports", true);
            FeatureFlags.SetOverride("LegacyGrid", false);
            Assert.True(new JsonFileFeatureFlagOverrideStore(file).GetOverride("NewReports"));

            FeatureFlags.SetOverride("NewReports", null);
            var reread = new JsonFileFeatureFlagOverrideStore(file);
            Assert.Null(reread.GetOverride("NewReports"));
            Assert.False(reread.GetOverride("LegacyGrid"));
        }

        [Fact]
        public void AnUnreadableFileGivesNoOverrides()
        {
            Directory.CreateDirectory(_folder);
            string file = Path.Combine(_folder, "FeatureFlags.json");
            File.WriteAllText(file, "not json");

            Assert.Null(new JsonFileFeatureFlagOverrideStore(file).GetOverride("NewReports"));
        }
    }
}

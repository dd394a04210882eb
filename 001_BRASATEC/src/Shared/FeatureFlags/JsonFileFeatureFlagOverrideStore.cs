/*
 * Holds the user's flag overrides in a dictionary that the constructor loads through Read.
 * GetOverride answers from that dictionary alone, and SetOverride changes the dictionary and then
 * rewrites the whole file from it. Both lock the same dictionary, so a read never sees a change
 * while its file write is under way.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;

namespace BRASATEC.Shared.FeatureFlags
{
    /// <summary>
    /// Keeps the user's feature flag states in a JSON file of the form
    /// <c>{"FlagKey":true,"OtherKey":false}</c>. The file is read when the store is created and
    /// written at each change.
    /// </summary>
    public class JsonFileFeatureFlagOverrideStore : IFeatureFlagOverrideStore
    {
        private readonly string _path;
        private readonly Dictionary<string, bool> _overrides;

        /// <summary>
        /// UseSimpleDictionaryFormat writes the dictionary as a plain object keyed by flag name,
        /// which is the form Read expects back.
        /// </summary>
        private static readonly DataContractJsonSerializer Serializer = new DataContractJsonSerializer(
            typeof(Dictionary<string, bool>), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });

        public JsonFileFeatureFlagOverrideStore(string path)
        {
            _path = path;
            _overrides = Read(path);
        }

        public bool? GetOverride(string key)
        {
            lock (_overrides)
                return _overrides.TryGetValue(key, out bool state) ? state : (bool?)null;
        }

        public void SetOverride(string key, bool? state)
        {
            lock (_overrides)
            {
                // Removing a key that is not there changes nothing, but the file is still
                // rewritten.
                if (state.HasValue)
                    _overrides[key] = state.Value;
                else
                    _overrides.Remove(key);

                // A bare file name has no folder part, so no folder is created and the file is
                // written relative to the working directory.
                string folder = Path.GetDirectoryName(_path);
                if (!string.IsNullOrEmpty(folder))
                    Directory.CreateDirectory(folder);
                // File.Create truncates an existing file, so afterwards the file holds exactly the
                // current dictionary.
                using (var stream = File.Create(_path))
                    Serializer.WriteObject(stream, _overrides);
            }
        }

        /// <summary>
        /// A missing or unreadable file means no overrides.
        /// </summary>
        private static Dictionary<string, bool> Read(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // A file holding JSON null reads as null, which becomes an empty dictionary.
                    using (var stream = File.OpenRead(path))
                        return (Dictionary<string, bool>)Serializer.ReadObject(stream) ?? new Dictionary<string, bool>();
                }
            }
            catch (System.Runtime.Serialization.SerializationException)
            {
            }
            return new Dictionary<string, bool>();
        }
    }
}

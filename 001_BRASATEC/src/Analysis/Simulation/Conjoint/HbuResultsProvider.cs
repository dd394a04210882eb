using System;
using System.Diagnostics;
using System.IO;

using BRASATEC.Shared.Serialization.Binary;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Keeps the results of a project that has no project file of its own (one made from an .hbu
    /// or a CSV file) as files in the temporary folder. Its keys are (scenario key, item key).
    /// </summary>
    public class HbuResultsProvider : ISerializeBinaryInfo
    {
        bool ISerializeBinaryInfo.ContainsData(params string[] keys) => DoResultsExist(keys[0], keys[1]);

        void ISerializeBinaryInfo.RemoveData(params string[] keys) => RemoveResults(keys[0], keys[1]);

        byte[] ISerializeBinaryInfo.GetData(params string[] keys) => LoadResults(keys[0], keys[1]);

        void ISerializeBinaryInfo.SetData(byte[] data, params string[] keys) => SaveResults(keys[0], keys[1], data);

        /// <summary>
        /// Results are keyed only by item key in the shared temp folder; the scenario key is not
        /// part of the path.
        /// </summary>
        private string GetFileName(string key)
        {
            return Path.Combine(Path.GetTempPath(), key);
        }

        public bool DoResultsExist(string scenariokey, string itemkey)
        {
            // Any I/O or path error counts as "no results".
            try {
                return File.Exists(GetFileName(itemkey));
            }
            catch {
                return false;
            }
        }

        public void RemoveResults(string scenariokey, string itemkey)
        {
            try {
                File.Delete(GetFileName(itemkey));
            }
            catch {
                // leaving pretty empty intentionally
                // if we fail, who cares, we tried our best
            }
        }

        public byte[] LoadResults(string scenariokey, string itemkey)
        {
            try {
                // Read failures of any kind come back as null, so callers must treat null as "not
                // cached".
                return File.ReadAllBytes(GetFileName(itemkey));
            }
            catch {
                // failure? -> null
            }

            return null;
        }

        public void SaveResults(string scenariokey, string itemkey, byte[] results)
        {
            try {
                // Unlike the other members, a write failure is traced and then rethrown to the
                // caller.
                File.WriteAllBytes(GetFileName(itemkey), results);
            }
            catch (Exception e) {
                Trace.WriteLine("Failed to write results to " + GetFileName(itemkey) + " : " + e.Message);
                throw;
            }
        }
    }
}

/*
 * Lets callers look up objectives results with a key written as separate string arguments.
 */
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Analysis.Simulation.Conjoint;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    [ExcludeFromCodeCoverage]
    internal static class ObjectivesResultItemExtensions
    {
        /// <summary>
        /// A params call builds a new array, and arrays compare by reference by default. Entries
        /// are therefore found only if the dictionary was created with a comparer that compares
        /// array contents. A missing key gives null.
        /// </summary>
        public static ObjectivesResultItem GetOrDefault(
            this Dictionary<string[], ObjectivesResultItem> results, params string[] key) =>
            results.TryGetValue(key, out var outValue)
            ? outValue
            : null;

        /// <summary>
        /// Unlike GetOrDefault, a missing key throws KeyNotFoundException.
        /// </summary>
        public static ObjectivesResultItem Get(
            this Dictionary<string[], ObjectivesResultItem> results, params string[] key) =>
            results[key];
    }
}

using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using GlobalSuppressions = System.Diagnostics.CodeAnalysis.SuppressMessageAttribute;

namespace BRASATEC.Windows.Simulation.Conjoint
{
    /// <summary>
    /// Collection of client side flags that can be used to manipulate the UI or screen behaviors of the simulator
    /// </summary>
    internal static class RuntimeServices
    {
        /// <summary>
        /// Works as a thread-safe set; the byte value is never read. Keys are lower-cased, so flag
        /// names are case-insensitive.
        /// </summary>
        private static readonly ConcurrentDictionary<string, byte> _flags = new ConcurrentDictionary<string, byte>();

        /// <summary>
        /// Create a new runtime flag with the specified name
        /// </summary>
        /// <param name="flag">Name of the new flag</param>
        public static void SetFlag(string flag)
        {
            // Setting a flag that is already set has no further effect. A null name throws.
            _flags[flag.ToLowerInvariant()] = 1;
            Trace.WriteLine("Setting flag " + flag);
        }

        /// <summary>
        /// Check for the existance of a flag
        /// </summary>
        /// <param name="flag">Flag to check</param>
        /// <returns>True if the flag is set, false otherwise</returns>
        public static bool HasFlag(string flag)
        {
            var on=_flags.ContainsKey(flag.ToLowerInvariant());
            Trace.WriteLine(string.Format("Checking for flag {0} = {1}", flag, on));
            return on;
        }

        /// <summary>
        /// Remove a flag if it is set. No action is taken if the flag was not ever set.
        /// </summary>
        /// <param name="flag">Flag to remove</param>
        public static void RemoveFlag(string flag)
        {
            byte tmp;
            // TryRemove does not throw when the flag is missing.
            _flags.TryRemove(flag.ToLowerInvariant(), out tmp);
            Trace.WriteLine("Removing flag " + flag);            
        }
    }
}

using System.Collections.Concurrent;
using System.Diagnostics;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
	/// <summary>
	/// Provides access to a collection of runtime flags
	/// </summary>
	internal static class RuntimeServices
	{
		/// <summary>
		/// Stores the flags in the collection
		/// </summary>
		private static readonly ConcurrentDictionary<string, byte> _flags = new ConcurrentDictionary<string, byte>();

		/// <summary>
		/// Sets a runtime flag in the collection
		/// </summary>
		/// <param name="flag">The runtime flag to add to the collection</param>
		public static void SetFlag(string flag)
		{
			// Keys are stored lower-cased with the invariant culture, so flag names match
			// case-insensitively on every locale; the byte value is never read, only the key's
			// presence matters.
			_flags[flag.ToLowerInvariant()] = 1;
			Trace.WriteLine("Setting flag " + flag);
		}

		/// <summary>
		/// Checks for the associated runtime flag in the collection
		/// </summary>
		/// <param name="flag">The runtime flag to look for in the collection</param>
		/// <returns>True, if flag found in the collection</returns>
		public static bool HasFlag(string flag)
		{
			// Uses the same lower-casing as SetFlag, otherwise a flag set as "Debug" would not be
			// found as "debug". A null flag throws here.
			bool hasFlag = _flags.ContainsKey(flag.ToLowerInvariant());
			Trace.WriteLine($"Checking for flag {flag} = {hasFlag}");
			return hasFlag;
		}

		/// <summary>
		/// Removes a runtime flag in the collection
		/// </summary>
		/// <param name="flag">The runtime flag to remove from the collection</param>
		public static void RemoveFlag(string flag)
		{
			// Removing a flag that was never set is not an error; TryRemove just returns false.
			_flags.TryRemove(flag.ToLowerInvariant(), out _);
			Trace.WriteLine("Removing flag " + flag);
		}
	}
}

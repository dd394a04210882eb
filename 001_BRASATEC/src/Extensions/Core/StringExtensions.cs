using System;

namespace BRASATEC.Extensions.Core
{
    /// <summary>
    /// Extension methods that search text.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Whether <paramref name="value"/> occurs in the text, compared by
        /// <paramref name="comparisonType"/> (for example ignoring case).
        /// </summary>
        public static bool Contains(this string text, string value, StringComparison comparisonType)
        {
            return text.IndexOf(value, comparisonType) >= 0;
        }
    }
}

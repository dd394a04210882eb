using System;
using System.Globalization;

namespace BRASATEC.Extensions.Core
{
    /// <summary>
    /// Extension methods that write numbers as text.
    /// </summary>
    public static class NumberFormatExtensions
    {
        /// <summary>
        /// Up to 339 decimals: enough for any double, so no value is written with an exponent.
        /// </summary>
        private static readonly string PlainFormat = "0." + new string('#', 339);

        /// <summary>
        /// The number in plain decimal notation, never with an exponent.
        /// </summary>
        public static string NoScientificNotation(this double value, CultureInfo culture)
        {
            return value.ToString(PlainFormat, culture);
        }

        /// <summary>
        /// The number rounded to at most <paramref name="decimals"/> decimals, without trailing
        /// zeros.
        /// </summary>
        public static string ToFriendlyString(this double value, int decimals, CultureInfo culture)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero).ToString(culture);
        }
    }
}

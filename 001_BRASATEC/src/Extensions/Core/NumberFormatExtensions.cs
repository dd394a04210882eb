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
        /// The number in plain decimal notation, never with an exponent, in
        /// <paramref name="culture"/> (the current culture when none is given).
        /// </summary>
        public static string NoScientificNotation(this double value, CultureInfo culture = null)
        {
            return value.ToString(PlainFormat, culture ?? CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The number of decimal places the number needs, to 15 significant digits: 1 gives 0,
        /// 1.25 gives 2. Numbers that are not finite or too large for decimal give 0.
        /// </summary>
        public static int GetPrecision(this double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value) || Math.Abs(value) >= (double)decimal.MaxValue)
                return 0;
            // The conversion keeps 15 significant digits; dividing by 1.000... drops the trailing
            // zeros, so the scale is the number of decimals needed.
            decimal normalized = (decimal)value / 1.000000000000000000000000000000000m;
            return (decimal.GetBits(normalized)[3] >> 16) & 0xFF;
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

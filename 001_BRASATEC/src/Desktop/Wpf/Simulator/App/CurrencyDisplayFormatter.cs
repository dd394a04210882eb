/*
 * Builds a currency label for a culture from its region: the native currency name with the native
 * culture name, plus the English currency and culture names after " / " when the region's native
 * and English names differ.
 */
using System.Globalization;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    internal static class CurrencyDisplayFormatter
    {
        public static string FormatDisplay(this CultureInfo locale)
        {
            var region = new RegionInfo(locale.Name);

            return string.Compare(region.NativeName, region.EnglishName) == 0
                ? region.CurrencyNativeName + " [" + locale.NativeName + "]"
                : region.CurrencyNativeName + " [" + locale.NativeName + "] / " + region.CurrencyEnglishName + " [" + locale.EnglishName + "]";
        }

        /// <summary>
        /// Convenience overload that first turns a culture name into a CultureInfo.
        /// </summary>
        public static string FormatDisplay(string locale)
        {
            return FormatDisplay(new CultureInfo(locale));
        }
    }
}

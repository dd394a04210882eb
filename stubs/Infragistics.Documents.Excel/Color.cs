// Part of the stand-in for Infragistics.Documents.Excel (Infragistics Excel library): the colour namespace the app
// names in a using alias; here it holds the conversion of colours to and from the ARGB text of an .xlsx file.
using System.Globalization;

namespace Infragistics.Documents.Excel.Color
{
    /// <summary>
    /// Converts colours to and from the eight hexadecimal digits (alpha, red, green, blue) of an .xlsx colour.
    /// </summary>
    internal static class ArgbText
    {
        internal static string From(System.Drawing.Color color)
        {
            return color.ToArgb().ToString("X8", CultureInfo.InvariantCulture);
        }

        internal static System.Drawing.Color To(string argb)
        {
            return System.Drawing.Color.FromArgb(int.Parse(argb, NumberStyles.HexNumber, CultureInfo.InvariantCulture));
        }
    }
}

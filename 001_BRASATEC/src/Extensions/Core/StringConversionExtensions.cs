using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BRASATEC.Extensions.Core
{
    /// <summary>
    /// Extension methods that read values from text.
    /// </summary>
    public static class StringConversionExtensions
    {
        /// <summary>
        /// Whether the text is a whole number (in the current culture).
        /// </summary>
        public static bool IsInteger(this string text)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out _);
        }

        /// <summary>
        /// Whether the text is a whole number above zero.
        /// </summary>
        public static bool IsIntegerGreaterThanZero(this string text)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int value) && value > 0;
        }

        /// <summary>
        /// Whether the text is a positive whole number (above zero).
        /// </summary>
        public static bool IsPositiveInteger(this string text)
        {
            return IsIntegerGreaterThanZero(text);
        }

        /// <summary>
        /// The whole number in the text, or <paramref name="defaultValue"/> when it is none.
        /// </summary>
        public static int ToInt32OrDefault(this string text, int defaultValue = 0)
        {
            return int.TryParse(text, NumberStyles.Integer, CultureInfo.CurrentCulture, out int value) ? value : defaultValue;
        }

        /// <summary>
        /// The number in the text, written in the invariant culture, or
        /// <paramref name="defaultValue"/> when it is none.
        /// </summary>
        public static double ToDoubleOrDefault(this string text, double defaultValue = 0)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : defaultValue;
        }

        /// <summary>
        /// The enum value whose Description attribute is the text, or whose name is the text.
        /// </summary>
        public static T FromDescription<T>(this string text) where T : struct, Enum
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var description = field.GetCustomAttribute<DescriptionAttribute>();
                if (description != null && description.Description == text)
                    return (T)field.GetValue(null);
            }
            return FromString<T>(text);
        }

        /// <summary>
        /// The enum value named by the text (case-sensitive).
        /// </summary>
        public static T FromString<T>(this string text) where T : struct, Enum
        {
            return (T)Enum.Parse(typeof(T), text);
        }

        /// <summary>
        /// The text's UTF-8 bytes in Base64.
        /// </summary>
        public static string ToBase64(this string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// The text whose UTF-8 bytes are written in Base64 in <paramref name="base64"/>.
        /// </summary>
        public static string FromBase64(this string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }
    }
}

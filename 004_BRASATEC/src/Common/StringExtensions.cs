using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BRASATEC
{
    /// <summary>
    /// Helpers for text.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Returns a new string with the same text.
        /// </summary>
        public static string Copy(this string text)
        {
            return text == null ? null : string.Copy(text);
        }

        /// <summary>
        /// Returns true when the text is a number in the locale. Thousands separators are
        /// accepted unless allowThousands is false.
        /// </summary>
        public static bool IsNumber(this string text, CultureInfo locale, bool allowThousands = true)
        {
            NumberStyles styles = allowThousands ? NumberStyles.Float | NumberStyles.AllowThousands : NumberStyles.Float;
            double value;
            return double.TryParse(text, styles, locale, out value);
        }

        /// <summary>
        /// Reads the text as a number in the locale; text that is not a number throws a
        /// FormatException with the given message.
        /// </summary>
        public static double ToDoubleOrError(this string text, CultureInfo locale, string message)
        {
            double value;
            if (!double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, locale, out value))
            {
                throw new FormatException(message);
            }
            return value;
        }

        /// <summary>
        /// Appends formatted text followed by a line end.
        /// </summary>
        public static StringBuilder AppendLine(this StringBuilder builder, string format, params object[] args)
        {
            return builder.AppendFormat(format, args).AppendLine();
        }

        /// <summary>
        /// Replaces each whole-word occurrence of word. A word ends at the start or end of the
        /// text, white space, a double quote, the list separator of the locale (";" when the
        /// locale uses "," for both lists and decimals) or one of the given delimiters.
        /// </summary>
        public static string ReplaceWord(this string text, string word, string replacement, CultureInfo locale, char[] delimiters)
        {
            if (string.IsNullOrEmpty(word))
            {
                return text;
            }

            string listseparator = locale.TextInfo.ListSeparator;
            if (listseparator == "," && locale.NumberFormat.NumberDecimalSeparator == ",")
            {
                listseparator = ";";
            }

            Func<int, bool> isboundary = i => i < 0 || i >= text.Length || char.IsWhiteSpace(text[i]) || text[i] == '"'
                || delimiters.Contains(text[i]) || string.CompareOrdinal(text, i, listseparator, 0, listseparator.Length) == 0;

            var result = new StringBuilder();
            int position = 0;
            int found;
            while ((found = text.IndexOf(word, position, StringComparison.Ordinal)) >= 0)
            {
                if (isboundary(found - 1) && isboundary(found + word.Length))
                {
                    result.Append(text, position, found - position).Append(replacement);
                    position = found + word.Length;
                }
                else
                {
                    result.Append(text, position, found + 1 - position);
                    position = found + 1;
                }
            }
            return result.Append(text, position, text.Length - position).ToString();
        }
    }
}

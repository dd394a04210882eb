using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace BRASATEC
{
    /// <summary>
    /// Helpers for numbers, enumeration values, time spans and random number generators.
    /// </summary>
    public static class ValueExtensions
    {
        /// <summary>
        /// Returns true when the value equals one of the given values.
        /// </summary>
        public static bool IsOneOf<T>(this T value, params T[] values)
        {
            return values.Contains(value);
        }

        /// <summary>
        /// Returns the text of the value's Description attribute, or its name when it has none.
        /// </summary>
        public static string ToDescription(this Enum value)
        {
            string name = value.ToString();
            FieldInfo field = value.GetType().GetField(name);
            var description = field?.GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : name;
        }

        /// <summary>
        /// Returns true when the values differ by no more than the tolerance.
        /// </summary>
        public static bool AlmostEquals(this double value, double other, double tolerance)
        {
            return Math.Abs(value - other) <= tolerance;
        }

        /// <summary>
        /// Returns true when the value is a finite number (neither NaN nor infinite).
        /// </summary>
        public static bool IsValid(this double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Writes a time span in words, for example "1 hour, 5 minutes, 3 seconds". Fractions of
        /// a second are dropped.
        /// </summary>
        public static string ToFriendlyTimeString(this TimeSpan span)
        {
            var parts = new List<string>();
            Action<int, string> add = (count, unit) =>
            {
                if (count > 0)
                {
                    parts.Add($"{count} {unit}{(count == 1 ? "" : "s")}");
                }
            };
            add(span.Days, "day");
            add(span.Hours, "hour");
            add(span.Minutes, "minute");
            add(span.Seconds, "second");
            return parts.Count == 0 ? "0 seconds" : string.Join(", ", parts);
        }

        /// <summary>
        /// Returns the whole numbers 0 to count-1 in a random order.
        /// </summary>
        public static int[] GenerateRandomSequence(this Random random, int count)
        {
            int[] sequence = Enumerable.Range(0, count).ToArray();
            for (int i = count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                int swap = sequence[i];
                sequence[i] = sequence[j];
                sequence[j] = swap;
            }
            return sequence;
        }
    }
}

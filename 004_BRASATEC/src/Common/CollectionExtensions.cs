using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BRASATEC
{
    /// <summary>
    /// Helpers for arrays, matrices (arrays of rows), lists and dictionaries.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// Creates a matrix of the given number of rows, each holding the given number of
        /// columns.
        /// </summary>
        public static T[][] AllocateMatrix<T>(this int rows, int columns)
        {
            T[][] matrix = new T[rows][];
            for (int r = 0; r < rows; r++)
            {
                matrix[r] = new T[columns];
            }
            return matrix;
        }

        /// <summary>
        /// Gets the number of rows of a matrix.
        /// </summary>
        public static int RowCount<T>(this T[][] matrix)
        {
            return matrix.Length;
        }

        /// <summary>
        /// Gets the number of columns of a matrix, which is the length of its first row (0 when
        /// it has no rows).
        /// </summary>
        public static int ColumnCount<T>(this T[][] matrix)
        {
            return matrix.Length == 0 ? 0 : matrix[0].Length;
        }

        /// <summary>
        /// Gets the number of rows of a two-dimensional array, its first dimension.
        /// </summary>
        public static int RowCount<T>(this T[,] matrix)
        {
            return matrix.GetLength(0);
        }

        /// <summary>
        /// Gets the number of columns of a two-dimensional array, its second dimension.
        /// </summary>
        public static int ColumnCount<T>(this T[,] matrix)
        {
            return matrix.GetLength(1);
        }

        /// <summary>
        /// Sets every element to the value.
        /// </summary>
        public static void Initialize<T>(this T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        /// <summary>
        /// Sets every element of every row to the value.
        /// </summary>
        public static void Initialize<T>(this T[][] matrix, T value)
        {
            foreach (T[] row in matrix)
            {
                row.Initialize(value);
            }
        }

        /// <summary>
        /// Sets every element to zero (the default value of T).
        /// </summary>
        public static void InitializeZero<T>(this T[] array)
        {
            array.Initialize(default(T));
        }

        /// <summary>
        /// Sets every element of every row to zero (the default value of T).
        /// </summary>
        public static void InitializeZero<T>(this T[][] matrix)
        {
            matrix.Initialize(default(T));
        }

        /// <summary>
        /// Returns a new array with the same elements.
        /// </summary>
        public static T[] Copy<T>(this T[] array)
        {
            return (T[])array.Clone();
        }

        /// <summary>
        /// Returns a new matrix whose rows are copies of the rows of this one.
        /// </summary>
        public static T[][] Copy<T>(this T[][] matrix)
        {
            return matrix.Select(row => row?.Copy()).ToArray();
        }

        /// <summary>
        /// Returns a new dictionary with the same entries; array values are copied, so the copy
        /// can be changed without changing this dictionary.
        /// </summary>
        public static SerializableDictionary<TKey, TValue> Copy<TKey, TValue>(this SerializableDictionary<TKey, TValue> dictionary)
        {
            var copy = new SerializableDictionary<TKey, TValue>();
            foreach (var entry in dictionary)
            {
                copy[entry.Key] = entry.Value is Array array ? (TValue)array.Clone() : entry.Value;
            }
            return copy;
        }

        /// <summary>
        /// Returns the rows of a matrix as its columns.
        /// </summary>
        public static T[][] Transpose<T>(this T[][] matrix)
        {
            return Analysis.MatrixMath.Transpose(matrix);
        }

        /// <summary>
        /// Returns the items as an array; an array is returned as it is.
        /// </summary>
        public static T[] AsArray<T>(this IEnumerable<T> items)
        {
            return items as T[] ?? items.ToArray();
        }

        /// <summary>
        /// Returns the items as a list; a list is returned as it is.
        /// </summary>
        public static List<T> AsList<T>(this IEnumerable<T> items)
        {
            return items as List<T> ?? items.ToList();
        }

        /// <summary>
        /// Returns the position of the first item that matches, or -1 when none does.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, Func<T, bool> match)
        {
            int index = 0;
            foreach (T item in items)
            {
                if (match(item))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// Returns the positions of all items that match.
        /// </summary>
        public static IEnumerable<int> IndicesOf<T>(this IEnumerable<T> items, Func<T, bool> match)
        {
            return items.Select((item, index) => match(item) ? index : -1).Where(index => index >= 0);
        }

        /// <summary>
        /// Returns true when at least one of the values is among the items.
        /// </summary>
        public static bool ContainsAny<T>(this IEnumerable<T> items, IEnumerable<T> values)
        {
            return values.Any(items.Contains);
        }

        /// <summary>
        /// Returns the items followed by the other items; with distinct, each item is returned
        /// once.
        /// </summary>
        public static IEnumerable<T> Join<T>(this IEnumerable<T> items, IEnumerable<T> others, bool distinct)
        {
            return distinct ? items.Union(others) : items.Concat(others);
        }

        /// <summary>
        /// Adds the given items to the list.
        /// </summary>
        public static void AddRange<T>(this List<T> list, params T[] items)
        {
            list.AddRange((IEnumerable<T>)items);
        }

        /// <summary>
        /// Returns true when both hold the same elements in the same order.
        /// </summary>
        public static bool CompareTo<T>(this IEnumerable<T> items, IEnumerable<T> others)
        {
            return items.SequenceEqual(others);
        }

        /// <summary>
        /// Returns true when both hold the same elements in the same order, as the comparer
        /// compares them; no sequence at all (null) is never the same.
        /// </summary>
        public static bool CompareTo<T>(this IEnumerable<T> items, IEnumerable<T> others, IEqualityComparer<T> comparer)
        {
            return others != null && items.SequenceEqual(others, comparer);
        }

        /// <summary>
        /// Returns true when both hold the same elements in the same order.
        /// </summary>
        public static bool Compare<T>(this IEnumerable<T> items, IEnumerable<T> others)
        {
            return items.SequenceEqual(others);
        }

        /// <summary>
        /// Combines the values with exclusive or, for example to hash a key of several parts.
        /// </summary>
        public static int Xor(this IEnumerable<int> values)
        {
            return values.Aggregate(0, (result, value) => result ^ value);
        }

        /// <summary>
        /// Writes the items as text for trace output, for example [1, 2, 3]; items that are
        /// sequences themselves are written the same way.
        /// </summary>
        public static string FormatString<T>(this IEnumerable<T> items)
        {
            var text = new StringBuilder("[");
            bool first = true;
            foreach (T item in items)
            {
                if (!first)
                {
                    text.Append(", ");
                }
                first = false;
                text.Append(item is System.Collections.IEnumerable sequence && !(item is string)
                    ? sequence.Cast<object>().FormatString()
                    : Convert.ToString(item, System.Globalization.CultureInfo.InvariantCulture));
            }
            return text.Append("]").ToString();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace BRASATEC.Extensions.Core
{
    /// <summary>
    /// Extension methods on sequences and dictionaries.
    /// </summary>
    public static class CollektionExtensions
    {
        /// <summary>
        /// The items without the one at <paramref name="index"/>.
        /// </summary>
        public static IEnumerable<T> ExceptAt<T>(this IEnumerable<T> items, int index)
        {
            return items.Where((item, i) => i != index);
        }

        /// <summary>
        /// Whether every one of <paramref name="values"/> is among the items.
        /// </summary>
        public static bool ContainsAll<T>(this IEnumerable<T> items, IEnumerable<T> values)
        {
            return ContainsAll(items, () => values, EqualityComparer<T>.Default);
        }

        /// <summary>
        /// Whether every one of the values that <paramref name="values"/> gives is among the items,
        /// compared with <paramref name="comparer"/>.
        /// </summary>
        public static bool ContainsAll<T>(this IEnumerable<T> items, Func<IEnumerable<T>> values, IEqualityComparer<T> comparer)
        {
            var set = new HashSet<T>(items, comparer);
            return values().All(set.Contains);
        }

        /// <summary>
        /// The dictionary's values for <paramref name="keys"/>, in the order of the keys; a key
        /// that is absent gives the default value.
        /// </summary>
        public static TValue[] GetValuesAsOrderedArray<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
        {
            return keys.Select(key => dictionary.TryGetValue(key, out TValue value) ? value : default(TValue)).ToArray();
        }
    }
}

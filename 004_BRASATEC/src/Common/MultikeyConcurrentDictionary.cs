using System.Collections.Concurrent;
using System.Collections.Generic;

namespace BRASATEC
{
    /// <summary>
    /// A thread-safe dictionary keyed by a sequence of keys, compared by the given comparer.
    /// </summary>
    public class MultikeyConcurrentDictionary<TKey, TValue> : ConcurrentDictionary<TKey[], TValue>
    {
        public MultikeyConcurrentDictionary(IEqualityComparer<TKey[]> comparer)
            : base(comparer)
        {
        }
    }
}

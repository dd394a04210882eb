/*
 * Two IObjectiveResultProvider implementations keyed by string arrays. The first is a concurrent
 * dictionary that matches keys with StringArrayComparer. The second is a read-only view over a
 * SearchResultList, whose setter and Add throw NotImplementedException.
 */
using System;
using System.Collections.Concurrent;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    class DefaultObjectResultProvider : ConcurrentDictionary<string[], ObjectivesResultItem>, IObjectiveResultProvider
    {
        public DefaultObjectResultProvider()
            : base(new StringArrayComparer())
        { }

        /// <summary>
        /// Sets the concurrency level to the processor count and presizes the table to capacity.
        /// </summary>
        public DefaultObjectResultProvider(int capacity) : base(Environment.ProcessorCount, capacity, new StringArrayComparer()) { }

        public void Add(string[] key, ObjectivesResultItem value)
        {
            // Indexer assignment replaces a value already stored under an equal key instead of
            // failing.
            this[key] = value;
        }
    }

    class SearchResultListResultProvider : IObjectiveResultProvider
    {
        SearchResultList list;

        public SearchResultListResultProvider(SearchResultList list)
        {
            this.list = list;
        }

        public ObjectivesResultItem this[params string[] key]
        {
            get
            {
                return list[key];
            }
            set { throw new NotImplementedException(); }
        }

        public void Add(string[] key, ObjectivesResultItem value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Lookups in this view go to the list and its ContainsObjectivesResultItem.
        /// </summary>
        public bool ContainsKey(params string[] key)
        {
            return list.ContainsObjectivesResultItem(key);
        }
    }
}

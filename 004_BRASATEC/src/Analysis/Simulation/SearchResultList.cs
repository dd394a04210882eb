/*
 * Collects the candidate solutions a search produces and returns them by position, by enumeration,
 * or by a three-part key that picks one option result from one item. Create chooses the backing
 * store once. It is either a bounded, sorted in-memory list that keeps only the best items for a
 * single objective, or an append-only temp file of length-prefixed protobuf records that also
 * keeps items in memory until the file passes a size threshold. Every public member forwards to
 * that store through a private interface. Dispose, which the finalizers also run, releases the
 * store, and in the file-backed case closes and deletes the temp file.
 */
namespace BRASATEC.Analysis.Simulation
{
    using System.Linq;
    using System.Collections.Generic;
    using System.IO;
    using BRASATEC.Analysis.Simulation.Conjoint;
    using BRASATEC.Application;
    using ProtoBuf;
    using System;

    // Search result list wraps access (IEnumerable, Count, etc) to items created during a search.
    // Cases with only a single objective function and without segmentation use a list based on a combination of List & Insert sorting suited to find best solutions.
    // All other cases use ProtoBuf.Net ref https://github.com/mgravell/protobuf-net
    public class SearchResultList : SearchResultList.ISearchResultListImpl, IEnumerable<SearchResultList.SearchResultListItem>, IDisposable
    {
        private SearchResultList() {}

        /// <summary>
        /// The list-based store is picked only when there is exactly one objective, exactly one
        /// segment label, and a result limit that is not -1 and is below 1000. For example, one
        /// cost objective, one label and limit 50 gives ListImpl, while two objectives or limit -1
        /// gives ProtoBufImpl.
        /// </summary>
        internal static SearchResultList Create(ObjectiveFunction[] searchobjectives, int expectedsearchresultcount, int searchresultlimit, IEnumerable<string> segmentlabels)
        {
            SearchResultList list = new SearchResultList();

            if (searchobjectives.Count() == 1 &&
                searchresultlimit != -1 && searchresultlimit < 1000 &&
                segmentlabels.Count() == 1)
            {
                list.impl = new ListImpl(searchobjectives[0], searchresultlimit);
            }
            else
            {
                list.impl = new ProtoBufImpl();
            }

            return list;
        }

        /// <summary>
        /// Runs Dispose so the temp file is removed even if the caller never disposes; repeated
        /// calls do nothing because Dispose clears impl.
        /// </summary>
        ~SearchResultList()
        {
            Dispose();
        }

        /// <summary>
        /// Member numbers 1 to 5 fix the protobuf layout of each record written to the temp file,
        /// so renumbering would make existing records unreadable.
        /// </summary>
        [ProtoContract]
        public class SearchResultListItem
        {
            /// <summary>
            /// Each new item gets a fresh GUID string as its ID, and the key-based lookups match
            /// key[1] against this ID.
            /// </summary>
            public SearchResultListItem()
            {
                ID = Guid.NewGuid().ToString();
            }
            [ProtoMember(1)]
            public string ID { get; set; }
            [ProtoMember(2)]
            public int Index { get; set; }
            [ProtoMember(3)]
            public OptionVariableValueTuple[] OptionVariableValues { get; set; }
            [ProtoMember(4)]
            public Dictionary<string, double[]> ObjectiveScores {get;set;} = new Dictionary<string, double[]>();
            [ProtoMember(5)]
            public Dictionary<string[], ObjectivesResultItem> OptionResults { get; set; } = new Dictionary<string[], ObjectivesResultItem>(new StringArrayComparer());

            /// <summary>
            /// Returns the item's scores for the given segment with the cost objective's entry
            /// negated. For example, scores [-120.0, 0.8] with Cost at index 0 become [120.0, 0.8].
            /// A segment missing from ObjectiveScores throws KeyNotFoundException from the
            /// dictionary indexer.
            /// </summary>
            internal SimpleObjectiveScoresInfo ToObjectiveScoresInfo(string segment, ObjectiveFunction[] objectives)
            {
                SimpleObjectiveScoresInfo info = new SimpleObjectiveScoresInfo { ID = ID };

                double[] objectivescores = ObjectiveScores[segment].Copy();
                int costobjectiveindex = objectives.IndexOf<ObjectiveFunction>(o => o == ObjectiveFunction.Cost);

                // All this for inverting the cost objective score (i.e., negative values) and committing to current behavior - ugh!
                if (costobjectiveindex >= 0)
                {
                    objectivescores[costobjectiveindex] *= -1.0;
                }

                info.ObjectiveScores = objectivescores;

                return info;
            }
        }

        public int Count
        {
            get
            {
                return impl.Count;
            }
        }

        /// <summary>
        /// In the list-based store the item may be rejected or may push the worst item out, so
        /// Count need not grow by one.
        /// </summary>
        public void Add(SearchResultListItem item)
        {
            impl.Add(item);
        }

        public SearchResultListItem this[int idx]
        {
            get
            {
                return (impl[idx]);
            }
        }

        public ObjectivesResultItem this[params string[] key]
        {
            get
            {
                return (impl[key]);
            }
        }

        public bool ContainsObjectivesResultItem(params string[] key)
        {
            return (impl.ContainsObjectivesResultItem(key));
        }

        public IEnumerator<SearchResultListItem> GetEnumerator()
        {
            return impl.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return impl.GetEnumerator();
        }

        /// <summary>
        /// Clearing impl makes later calls do nothing here, but the other members forward to impl
        /// and must not be used after this.
        /// </summary>
        public void Dispose()
        {
            if (impl != null)
            {
                impl.Dispose();
                impl = null;
            }
        }

        /// <summary>
        /// Appends every item to a temp file through a queue of writes and also keeps items in
        /// results while the file is small. Reads wait for pending writes, then come from memory or
        /// from the file depending on its size.
        /// </summary>
        private class ProtoBufImpl : ISearchResultListImpl
        {
            const long Threshold = 2 << 26; // 2 << 26 results in 128 megabytes

            readonly string filename;

            /// <summary>
            /// results holds items kept in memory, and offsets holds the file position where each
            /// written record starts, in write order.
            /// </summary>
            List<SearchResultList.SearchResultListItem> results = new List<SearchResultList.SearchResultListItem>();
            List<long> offsets = new List<long>();
            FileStream fstream;
            TaskQueue queue = new TaskQueue();
            /// <summary>
            /// The task of the most recently queued write; readers wait on it before touching
            /// results, offsets or the file.
            /// </summary>
            System.Threading.Tasks.Task written = System.Threading.Tasks.Task.FromResult(0);
            int count;
            /// <summary>
            /// File length after the last finished write, which both Add and GetEnumerator compare
            /// against Threshold.
            /// </summary>
            long length;

            private delegate SearchResultListItem GetItemHandler(int idx);

            GetItemHandler GetItem;

            public ProtoBufImpl()
            {
                filename = Path.GetTempFileName();
                System.Diagnostics.Trace.WriteLine("Initiated protocol buffer search result list " + filename);
            }

            ~ProtoBufImpl()
            {
                Dispose();
            }

            public int Count
            {
                get
                {
                    return count;
                }
            }

            public void Add(SearchResultListItem item)
            {
                // The stream is opened on the first Add with FileMode.Create, which truncates the
                // empty file that GetTempFileName already created.
                if (fstream == null)
                {
                    fstream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite);
                }

                // The file length after the last finished write decides only whether the item is
                // kept in memory. Add leaves the file to the queued writes; an item's offset is
                // recorded when its write runs.
                long preoffset = length;

                // While no write has finished (offsets empty) or the file is under Threshold, the
                // item is kept in results; past that point, later items exist only in the file.
                if (offsets.Count() == 0 || preoffset < Threshold)
                {
                    results.Add(item);
                }

                // The write is deferred to the queue, so Count grows here and offsets only when
                // the queued write runs.
                count++;
                written = queue.Enqueue(() =>
                {
                    // The write starts at the end of the file. The Base128 length prefix lets a
                    // single item be read back from that offset without knowing its size. The
                    // lock keeps a read on another thread from moving the position mid-write.
                    lock (fstream)
                    {
                        offsets.Add(fstream.Seek(0, SeekOrigin.End));
                        Serializer.SerializeWithLengthPrefix(fstream, item, PrefixStyle.Base128);
                        length = fstream.Position;
                    }

                    return System.Threading.Tasks.Task.FromResult(0);
                });
            }

            public SearchResultListItem this[int idx]
            {
                get
                {
                    // Count includes items whose write is still queued, so an index can pass this
                    // check before its record exists on disk.
                    if (idx < 0 || idx > Count - 1)
                    {
                        throw new IndexOutOfRangeException();
                    }

                    // An item added but not yet written is read once the queued writes are done.
                    written.Wait();

                    // The read strategy is chosen on first access from the file length at that
                    // moment, and again when the item asked for is past those kept in memory.
                    if (GetItem == null || idx >= results.Count)
                    {
                        System.Diagnostics.Trace.WriteLine(string.Format("SearchResultList Length {0} Bytes", fstream.Length));
                        // Above Threshold each read seeks to the stored offset and deserializes
                        // one record under the same lock the writes use; otherwise the item comes
                        // straight from results.
                        if (fstream.Length > Threshold)
                        {
                            GetItem = (x) => {
                                lock (fstream)
                                {
                                    fstream.Seek(offsets[x], System.IO.SeekOrigin.Begin);
                                    return (Serializer.DeserializeWithLengthPrefix<SearchResultListItem>(fstream, PrefixStyle.Base128));
                                }
                            };
                        }
                        else
                        {
                            GetItem = (x) => {
                                return results[x];
                            };
                        }
                    }

                    return GetItem(idx);
                }
            }

            /// <summary>
            /// Finds the first item whose ID equals key[1], then looks up its option result under
            /// the pair {key[0], key[2]}. It throws KeyNotFoundException when no ID matches, and
            /// the dictionary indexer throws it as well when the pair is absent.
            /// </summary>
            public ObjectivesResultItem this[params string[] key]
            {
                get
                {
                    string segment = key[1];
                    SearchResultListItem item = null;

                    foreach (SearchResultListItem r in this)
                    {
                        if (r.ID == segment)
                        {
                            item = r;
                            break;
                        }
                    }

                    if (item != null)
                    {
                        string[] optionalternative = new string[] { key[0], key[2] };

                        return (item.OptionResults[optionalternative]);
                    }
                    else
                    {
                        throw new KeyNotFoundException();
                    }
                }
            }

            /// <summary>
            /// Uses the same lookup as the indexer but returns false instead of throwing.
            /// </summary>
            public bool ContainsObjectivesResultItem(params string[] key)
            {
                string segment = key[1];
                SearchResultListItem item = null;

                foreach (SearchResultListItem r in this)
                {
                    if (r.ID == segment)
                    {
                        item = r;
                        break;
                    }
                }

                if (item != null)
                {
                    string[] optionalternative = new string[] { key[0], key[2] };

                    return (item.OptionResults.ContainsKey(optionalternative));
                }
                else
                {
                    return (false);
                }
            }

            public IEnumerator<SearchResultListItem> GetEnumerator()
            {
                written.Wait();
                System.Diagnostics.Trace.WriteLine(string.Format("SearchResultList Length {0} Bytes", length));
                // Decides from the length after the last finished write: a large file is streamed
                // record by record, and a small one is enumerated from results.
                if (length > Threshold)
                {
                    return (GetStreamEnumerator());
                }
                else
                {
                    return (results.GetEnumerator());
                }
            }

            /// <summary>
            /// Each step goes through the indexer, so each item is read and deserialized separately
            /// rather than holding the whole file in memory.
            /// </summary>
            private IEnumerator<SearchResultListItem> GetStreamEnumerator()
            {
                for (int i = 0; i < Count; i++)
                {
                    yield return (this[i]);
                }
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public void Dispose()
            {
                System.Diagnostics.Trace.WriteLine("Disposing protocol buffer");
                if (fstream != null)
                {
                    fstream.Dispose();
                    fstream = null;
                }

                // The existence check covers a file that has already been deleted by an earlier
                // Dispose call.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
            }
        }

        /// <summary>
        /// Keeps at most searchresultlimit items, sorted best-first for a single objective by
        /// inserting each new item in order.
        /// </summary>
        private class ListImpl : List<SearchResultListItem>, ISearchResultListImpl
        {
            private int searchresultlimit;
            private ItemComparer comparer;

            public ListImpl(ObjectiveFunction objective, int searchresultlimit)
            {
                System.Diagnostics.Trace.WriteLine("Initiated list-based search result list");
                this.searchresultlimit = searchresultlimit;
                // The extra slot holds the one item that can exceed the limit between Insert and
                // the trim at the end of Add.
                this.Capacity = this.searchresultlimit + 1;
                comparer = new ItemComparer(objective == ObjectiveFunction.Cost);
            }

            /// <summary>
            /// For example, with limit 3, a non-cost objective and scores [9, 7, 5], adding 6
            /// passes the last-item check, stops the scan at 5, inserts to give [9, 7, 6, 5], then
            /// the trim drops 5.
            /// </summary>
            void ISearchResultListImpl.Add(SearchResultListItem item)
            {
                if (this.Count == 0) { Add(item); return; }
                // When the list is full and its worst item already ranks ahead of the new one, the
                // new item is dropped without scanning.
                if (this.Count == searchresultlimit && comparer.Compare(this[searchresultlimit-1],item) == -1) { return; }
                int i = 0;
                // The scan stops at the first item ranking after the new one; items with equal
                // scores are passed over, so the new item goes after them.
                for (; i < this.Count && comparer.Compare(this[i], item) != 1; i++) ;
                if (i == this.Count) { this.Add(item); }
                else { this.Insert(i, item); }
                while (this.Count > searchresultlimit) { this.RemoveAt(searchresultlimit); }
            }

            public ObjectivesResultItem this[params string[] key]
            {
                get
                {
                    string segment = key[1];
                    SearchResultListItem item = null;

                    foreach (SearchResultListItem r in this)
                    {
                        if (r.ID == segment)
                        {
                            item = r;
                            break;
                        }
                    }

                    if (item != null)
                    {
                        string[] optionalternative = new string[] { key[0], key[2] };

                        return (item.OptionResults[optionalternative]);
                    }
                    else
                    {
                        throw new KeyNotFoundException();
                    }
                }
            }

            public bool ContainsObjectivesResultItem(params string[] key)
            {
                string segment = key[1];
                SearchResultListItem item = null;

                foreach (SearchResultListItem r in this)
                {
                    if (r.ID == segment)
                    {
                        item = r;
                        break;
                    }
                }

                if (item != null)
                {
                    string[] optionalternative = new string[] { key[0], key[2] };

                    return (item.OptionResults.ContainsKey(optionalternative));
                }
                else
                {
                    return (false);
                }
            }

            public void Dispose()
            {
                // Nothing to do since we don't allocate resources that need to be freed
            }

            /// <summary>
            /// Ranks items by one score: ascending for cost, so the lowest cost comes first, and
            /// descending for every other objective.
            /// </summary>
            private class ItemComparer : IComparer<SearchResultListItem>
            {

                bool iscost;
                public ItemComparer(bool iscost)
                { this.iscost = iscost; }

                /// <summary>
                /// Compares the first score of the first ObjectiveScores entry enumerated. For
                /// example, with iscost true, u = 10 and v = 12 returns -1, so x ranks first.
                /// </summary>
                public int Compare(SearchResultListItem x, SearchResultListItem y)
                {
                    double u = x.ObjectiveScores.Values.First().First();
                    double v = y.ObjectiveScores.Values.First().First();

                    if (u > v) return (iscost ? 1: -1);
                    if (u < v) return (iscost ? -1: 1);

                    return (0);
                }
            }
        }

        /// <summary>
        /// Common surface of the two stores; the outer class forwards each of its members here.
        /// </summary>
        private interface ISearchResultListImpl : IEnumerable<SearchResultListItem>, IDisposable
        {
            int Count { get; }

            void Add(SearchResultListItem item);

            SearchResultListItem this[int idx] { get; }

            ObjectivesResultItem this[params string[] key] { get; }

            bool ContainsObjectivesResultItem(params string[] key);
        }

        private ISearchResultListImpl impl;
    }
}

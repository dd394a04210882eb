/*
 * Stores a set of conditional price tables, each mapping level tuples over a list of attributes to
 * a price and a label. It serves the IConditionalPriceInfo lookups used for pricing and
 * extrapolation checks, lets callers add, remove and edit tables and rows, and exposes each table
 * as a ConditionalPriceTable view through the indexer and enumerator. For XML, the four lists are
 * written as repeated elements through the Xml properties and read back by ReadXml, which replaces
 * all four lists at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using BRASATEC.Analysis.Simulation.Conjoint.Core;
using BRASATEC.Data;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Parallel lists, one entry per table: enabled flag, price attribute, tuple table and
    /// include-missing flag. Every add and remove touches all four so that their indexes stay
    /// aligned. The info is also a list of its tables, each seen as a ConditionalPriceTable.
    /// </summary>
    public class ConditionalPriceInfo : IConditionalPriceInfo, IEnumerable<ConditionalPriceTable>, IXmlSerializable
    {
        /// <summary>
        /// Value and optional label of one table row; the label is text a scenario option can use
        /// to name the price.
        /// </summary>
        public class PriceInfo
        {
            public Double Value { get; set; }
            public String Label { get; set; }
        }

        private List<Boolean> lstEnabled = new List<bool>();
        private List<Int32> lstPriceAttributes = new List<Int32>();
        private List<TupleTable<Int32, Int32, PriceInfo>> lstTables = new List<TupleTable<int, int, PriceInfo>>();
        private List<Boolean> lstIncludeMissingValues = new List<bool>();

        #region Properties for Serialization
        /// <summary>
        /// The Xml properties copy the lists out on get and replace them on set; a null value
        /// leaves the list as it was.
        /// </summary>
        [XmlElement("Enabled")]
        public Boolean[] XmlEnabled
        {
            get { return lstEnabled.ToArray(); }
            set
            {
                if (value != null)
                    lstEnabled = value.ToList();
            }
        }

        [XmlElement("PriceAttribute")]
        public Int32[] XmlPriceAttributes
        {
            get { return lstPriceAttributes.ToArray(); }
            set
            {
                if (value != null)
                    lstPriceAttributes = value.ToList();
            }
        }

        [XmlElement("TupleTable")]
        public TupleTable<Int32, Int32, PriceInfo>[] XmlTupleTables
        {
            get { return lstTables.ToArray(); }
            set
            {
                if (value != null)
                    lstTables = value.ToList();
            }
        }

        [XmlElement("IncludeMissing")]
        public Boolean[] XmlIncludeMissing
        {
            get { return lstIncludeMissingValues.ToArray(); }
            set
            {
                if (value != null)
                    lstIncludeMissingValues = value.ToList();
            }
        } 
        #endregion

        #region IXmlSerializable

        /// <summary>
        /// Shared serializer for one table, rooted at the same TupleTable element name that ReadXml
        /// matches and WriteXml emits.
        /// </summary>
        private static readonly XmlSerializer TupleTableSerializer = new XmlSerializer(typeof(TupleTable<Int32, Int32, PriceInfo>), new XmlRootAttribute("TupleTable"));

        /// <summary>
        /// No schema is supplied, which IXmlSerializable allows.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Reads the elements WriteXml writes, in any order, and sets the lists through the
        /// serialization properties.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            List<Boolean> enabled = new List<bool>();
            List<Int32> priceattributes = new List<Int32>();
            List<TupleTable<Int32, Int32, PriceInfo>> tables = new List<TupleTable<int, int, PriceInfo>>();
            List<Boolean> includemissing = new List<bool>();

            // An empty wrapper element has no end tag, so ReadEndElement must not be called for
            // it.
            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (!empty)
            {
                // MoveToContent steps past whitespace and comments so that the loop sees each
                // child element and stops at the end tag.
                reader.MoveToContent();
                while (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.LocalName)
                    {
                        case "Enabled":
                            enabled.Add(reader.ReadElementContentAsBoolean());
                            break;
                        case "PriceAttribute":
                            priceattributes.Add(reader.ReadElementContentAsInt());
                            break;
                        case "TupleTable":
                            tables.Add((TupleTable<Int32, Int32, PriceInfo>)TupleTableSerializer.Deserialize(reader));
                            break;
                        case "IncludeMissing":
                            includemissing.Add(reader.ReadElementContentAsBoolean());
                            break;
                        default:
                            reader.Skip();
                            break;
                    }
                    reader.MoveToContent();
                }
                reader.ReadEndElement();
            }

            // Each list is replaced as a whole, so a document with none of an element kind leaves
            // that list empty rather than keeping earlier entries.
            XmlEnabled = enabled.ToArray();
            XmlPriceAttributes = priceattributes.ToArray();
            XmlTupleTables = tables.ToArray();
            XmlIncludeMissing = includemissing.ToArray();
        }

        /// <summary>
        /// Writes the lists element by element, under the names of the serialization properties,
        /// as the XmlSerializer wrote them before the info became a list of its tables.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            // An empty namespace set keeps the serializer from adding xmlns declarations to each
            // table element.
            var namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            foreach (Boolean enabled in XmlEnabled)
                writer.WriteElementString("Enabled", XmlConvert.ToString(enabled));
            foreach (Int32 priceattribute in XmlPriceAttributes)
                writer.WriteElementString("PriceAttribute", XmlConvert.ToString(priceattribute));
            foreach (TupleTable<Int32, Int32, PriceInfo> table in XmlTupleTables)
                TupleTableSerializer.Serialize(writer, table, namespaces);
            foreach (Boolean includemissing in XmlIncludeMissing)
                writer.WriteElementString("IncludeMissing", XmlConvert.ToString(includemissing));
        }

        #endregion

        #region List of tables

        /// <summary>
        /// The table at the index, seen through this info: its changes are this info's changes.
        /// </summary>
        public ConditionalPriceTable this[Int32 idx]
        {
            get { return new ConditionalPriceTable(this, idx); }
        }

        /// <summary>
        /// Adds a copy of the table, with its enabled and include-missing flags, after the tables
        /// already held.
        /// </summary>
        public void Add(ConditionalPriceTable table)
        {
            Int32 priceattribute = -1;
            Int32[] participatingattributes = null;
            Int32[][] tuples = null;
            Double[] values = null;
            String[] labels = null;
            // Reads the source table through its own info, so the table can belong to this info or
            // to another one.
            table.Info.GetTable(table.Index, ref priceattribute, ref participatingattributes, ref tuples, ref values, ref labels);

            Int32 idx = AddTable(priceattribute, participatingattributes, tuples, values, labels);
            SetTableEnabled(idx, table.Info.IsTableEnabled(table.Index));
            SetMissingsIncluded(idx, table.Info.IsMissingsIncluded(table.Index));
        }

        public void AddRange(IEnumerable<ConditionalPriceTable> tables)
        {
            foreach (ConditionalPriceTable table in tables)
                Add(table);
        }

        /// <summary>
        /// Yields a fresh view per index; TableCount is re-read on each step, so removing tables
        /// while enumerating shortens the run.
        /// </summary>
        public IEnumerator<ConditionalPriceTable> GetEnumerator()
        {
            for (Int32 i = 0; i < TableCount; i++)
                yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IConditionalPriceInfo Properties
        public Int32 TableCount { get { return lstPriceAttributes.Count; } }
        public IEnumerable<Int32> PriceAttributes
        {
            get { return lstPriceAttributes; }
        }
        /// <summary>
        /// Deferred query: the enabled flags are read when the result is enumerated, not when the
        /// property is read.
        /// </summary>
        public IEnumerable<Int32> EnabledPriceAttributes
        {
            get { return lstPriceAttributes.Where((p, i) => lstEnabled[i]); }
        }
        #endregion

        /// <summary>
        /// KeyLength counts the table's key positions, one per participating attribute.
        /// </summary>
        public Int32 GetParticipatingAttributeCount(Int32 idx)
        {
            return lstTables[idx].KeyLength;
        }

        public void GetParticipatingAttributes(Int32 idx, ref Int32 priceattribute, ref Int32[] participatingattributes)
        {
            priceattribute = lstPriceAttributes[idx];
            participatingattributes = lstTables[idx].Sources;
        }
        /// <summary>
        /// Uses the first table for the price attribute; an attribute with no table gives index -1,
        /// and the list indexer then throws ArgumentOutOfRangeException.
        /// </summary>
        public Int32[] GetParticipatingAttributesByPrice(Int32 priceattribute)
        {
            int idx = lstPriceAttributes.IndexOf(priceattribute);
            return lstTables[idx].Sources;
        }

        public Int32 GetTableTupleCount(Int32 idx)
        {
            return lstTables[idx].Count;
        }

        public void GetTuple(Int32 table, Int32 row, ref Int32[] levels, ref Double value, ref String label)
        {
            // Rows are numbered by the table's key order, rebuilt into an array on each call; row
            // numbers hold only while the table is unchanged.
            Int32[][] tuples = lstTables[table].Keys.ToArray();
            levels = tuples[row];
            PriceInfo info = lstTables[table][levels];
            value = info.Value;
            label = info.Label;
        }
        public void GetTuple(Int32 table, Int32[] levels, ref Double value, ref String label)
        {
            PriceInfo priceinfo = lstTables[table][levels];
            value = priceinfo.Value;
            label = priceinfo.Label;
        }
        public void SetTuple(Int32 table, Int32[] levels, Double value, String label)
        {
            // Stores a new PriceInfo under the levels, so later changes to a row go through this
            // method.
            lstTables[table][levels] = new PriceInfo { Value = value, Label = label };
        }
        public Boolean RemoveTuple(Int32 table, Int32[] levels)
        {
            return lstTables[table].Remove(levels);
        }
        /// <summary>
        /// A level of 0 or less and the price attribute's position match anything; every other
        /// position must equal the row's level. Example: with the price attribute last, levels [2,
        /// 0, 0] match every row whose first level is 2. The matches are returned only if some
        /// matched value is non-zero and some matched label is non-empty; otherwise all three
        /// outputs are null.
        /// </summary>
        public void GetTupleMatches(Int32 table, Int32[] levels, ref Int32[][] tuplematches, ref Double[] values, ref String[] labels)
        {
            TupleTable<int, int, PriceInfo> tuples = lstTables[table];
            List<Int32[]> matchedtuples = new List<int[]>();
            List<Double> latchedvalues = new List<double>();
            List<String> matchedlabels = new List<string>();
            Int32 priceattribute = lstPriceAttributes[table];
            Int32 priceIndex = tuples.Sources.IndexOf(i => i == priceattribute);

            foreach (Int32[] tuple in tuples.Keys)
            {
                Boolean matches = true;
                for (Int32 ind = 0; ind < levels.Length && matches; ++ind)
                {
                    if (ind != priceIndex && levels[ind] > 0 && levels[ind] != tuple[ind])
                        matches = false;
                }

                if (matches)
                {
                    matchedtuples.Add(tuple);
                    latchedvalues.Add(tuples[tuple].Value);
                    matchedlabels.Add(tuples[tuple].Label);
                }
            }

            if (latchedvalues.Any(v => v != 0) && matchedlabels.Any(l => !String.IsNullOrEmpty(l)))
            {
                tuplematches = matchedtuples.ToArray();
                values = latchedvalues.ToArray();
                labels = matchedlabels.ToArray();
                return;
            }

            tuplematches = null;
            values = null;
            labels = null;
        }

        /// <summary>
        /// The returned tuples, values and labels are parallel arrays in the table's key order.
        /// </summary>
        public void GetTable(Int32 idx, ref Int32 priceattribute, ref Int32[] participatingattributes, ref Int32[][] tuples, ref Double[] values, ref String[] labels)
        {
            TupleTable<Int32, Int32, PriceInfo> table = lstTables[idx];
            priceattribute = lstPriceAttributes[idx];
            participatingattributes = table.Sources;
            
            tuples = table.Keys.ToArray();
            values = new double[tuples.RowCount()];
            labels = new String[tuples.RowCount()];

            for(Int32 i = 0; i < tuples.RowCount(); i++)
            {
                PriceInfo info = table[tuples[i]];
                values[i] = info.Value;
                labels[i] = info.Label;
            }
        }
        /// <summary>
        /// values and labels are read at the same positions as tuples. A new table goes last, is
        /// enabled and does not include missings; its index is returned. Nothing here checks for
        /// another table with the same price attribute, while ConditionalPriceCoder.Create throws
        /// on two enabled ones.
        /// </summary>
        public Int32 AddTable(Int32 priceattribute, Int32[] participatingattributes, Int32[][] tuples, Double[] values, String[] labels)
        {
            TupleTable<Int32, Int32, PriceInfo> table = new TupleTable<Int32, Int32, PriceInfo>(participatingattributes);
            for (Int32 i = 0; i < tuples.RowCount(); i++)
            {
                table[tuples[i]] = new PriceInfo { Value = values[i], Label = labels[i] };
            }

            Int32 idx = lstPriceAttributes.Count;
            lstEnabled.Add(true);
            lstPriceAttributes.Add(priceattribute);
            lstTables.Add(table);
            lstIncludeMissingValues.Add(false);

            return idx;
        }
        /// <summary>
        /// An index of -1, as from a failed IndexOf, removes nothing and gives false; the four
        /// lists are trimmed together so indexes stay aligned.
        /// </summary>
        public Boolean RemoveTable(Int32 idx)
        {
            if (idx != -1)
            {
                lstPriceAttributes.RemoveAt(idx);
                lstTables.RemoveAt(idx);
                lstEnabled.RemoveAt(idx);
                lstIncludeMissingValues.RemoveAt(idx);
            }
            return idx != -1;
        }

        /// <summary>
        /// The flag methods index the lists directly and throw for an index outside the tables.
        /// </summary>
        public Boolean IsTableEnabled(Int32 idx)
        {
            return lstEnabled[idx];
        }
        public void SetTableEnabled(Int32 idx, Boolean enabled)
        {
            lstEnabled[idx] = enabled;
        }

        public Boolean IsMissingsIncluded(Int32 idx)
        {
            return lstIncludeMissingValues[idx];
        }
        public void SetMissingsIncluded(Int32 idx, Boolean include)
        {
            lstIncludeMissingValues[idx] = include;
        }   
    }
}

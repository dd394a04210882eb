/*
 * Old XML layouts of conjoint manager data are read here and turned into their current types
 * through explicit conversion operators. Conditional price data is held as three parallel lists
 * with one entry per table. AddTable keeps the three lists in step, and the Xml properties replace
 * them wholesale during deserialization. Holdout tasks and prohibited combinations are copied into
 * new current collections. The design-constraint wrapper passes its parts to
 * DesignConstraintInfo.Create after converting its prohibition list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRASATEC;
using BRASATEC.Extensions.Core;
using System.Xml.Serialization;
using BRASATEC.Data.Conjoint;
using BRASATEC.Analysis.Utilities.Abstractions;
using BRASATEC.Analysis;
using BRASATEC.Analysis.Simulation.Conjoint.Abstractions;
using BRASATEC.Analysis.Simulation.Conjoint;
using BRASATEC.Analysis.Simulation.Conjoint.Core;
using System.Xml;
using System.Xml.Schema;
using BRASATEC.Analysis.Utilities.Providers.Individual.Hbu;
using BRASATEC.Data;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    #region Conjoint Manager Data Classes

    #region Restricted Price Levels

    /// <summary>
    /// Entry idx of _enabled, _priceAttributes and _tables all describe the same table, so any
    /// change must touch all three lists together.
    /// </summary>
    public class ConditionalPriceInfo_pre150
    {
        #region Private Fields

        private List<bool> _enabled = new List<bool>();
        private List<int> _priceAttributes = new List<int>();
        private List<TupleTable<int, int, PriceInfo>> _tables = new List<TupleTable<int, int, PriceInfo>>();

        #endregion

        #region Properties

        public int TableCount => _tables.Count();

        #endregion

        #region Public Methods

        /// <summary>
        /// Fills the ref arguments from table idx; values[i] and labels[i] come from the entry
        /// keyed by tuples[i], so the three outputs line up row by row.
        /// </summary>
        public void GetTable(int idx
            , ref int priceattribute
            , ref int[] participatingattributes
            , ref int[][] tuples
            , ref double[] values
            , ref string[] labels)
        {
            TupleTable<int, int, PriceInfo> table = _tables[idx];
            priceattribute = _priceAttributes[idx];

            participatingattributes = table.Sources;
            tuples = table.Keys.ToArray();

            values = new double[tuples.RowCount()];
            labels = new string[tuples.RowCount()];
            for (int i = 0; i < tuples.RowCount(); i++)
            {
                var info = table[tuples[i]];
                values[i] = info.Value;
                labels[i] = info.Label;
            }
        }

        /// <summary>
        /// Stores each tuples[i] with values[i] and labels[i], so the three arrays need matching
        /// rows. The new table starts enabled, and its index is the list count before adding: the
        /// first table returns 0, the second 1, and GetTable, IsTableEnabled and SetTableEnabled
        /// take that index.
        /// </summary>
        public int AddTable(int priceattribute, int[] participatingattributes, int[][] tuples, double[] values, string[] labels)
        {
            TupleTable<int, int, PriceInfo> table = new TupleTable<int, int, PriceInfo>(participatingattributes);

            for (int i = 0; i < tuples.RowCount(); i++)
            {
                table[tuples[i]] = new PriceInfo
                {
                    Value = values[i],
                    Label = labels[i]
                };
            }
            int idx = _priceAttributes.Count;
            _enabled.Add(true);
            _priceAttributes.Add(priceattribute);
            _tables.Add(table);
            return idx;
        }

        public bool IsTableEnabled(int idx)
        {
            return _enabled[idx];
        }

        public void SetTableEnabled(int idx, bool enabled)
        {
            _enabled[idx] = enabled;
        }

        #endregion

        #region Serialization

        /// <summary>
        /// A null from the serializer leaves the list as it is; otherwise the list is replaced, not
        /// merged. The two properties below work the same way, and all three lists must end up the
        /// same length for the indexes to match.
        /// </summary>
        [XmlElement("Enabled")]
        public bool[] XmlEnabled
        {
            get { return _enabled.ToArray(); }
            set
            {
                if (value != null)
                {
                    _enabled = value.ToList();
                }
            }
        }

        [XmlElement("PriceAttribute")]
        public int[] XmlPriceAttributes
        {
            get { return _priceAttributes.ToArray(); }
            set
            {
                if (value != null)
                {
                    _priceAttributes = value.ToList();
                }
            }
        }

        [XmlElement("TupleTable")]
        public TupleTable<int, int, PriceInfo>[] XmlTupleTables
        {
            get { return _tables.ToArray(); }
            set
            {
                if (value != null)
                {
                    _tables = value.ToList();
                }
            }
        }

        #endregion

        #region Inner Classes

        public class PriceInfo
        {
            public double Value { get; set; }

            public string Label { get; set; }
        }

        #endregion

        #region Conversion Operators

        /// <summary>
        /// Builds one ConditionalPriceTable per stored index, carrying over the price attribute,
        /// participating attributes, tuple keys with their labels and values, and the enabled flag.
        /// The loop runs over the count of _enabled, so the other two lists need at least that many
        /// entries.
        /// </summary>
        public static explicit operator ConditionalPriceInfo(ConditionalPriceInfo_pre150 source)
        {
            ConditionalPriceInfo info = new ConditionalPriceInfo();
            for (int idx = 0; idx < source._enabled.Count(); idx++)
            {
                // Labels and values are read by key, so entry k in each array belongs to the same
                // tuple.
                int[][] tuples = source._tables[idx].Keys.AsArray();

                string[] labels = tuples
                    .Select(t => source._tables[idx][t].Label).ToArray();
                double[] values = tuples
                    .Select(t => source._tables[idx][t].Value).ToArray();
                ConditionalPriceTable table = new ConditionalPriceTable(
                    source._priceAttributes[idx],
                    source._tables[idx].Sources,
                    tuples,
                    labels,
                    values
                    );

                table.Enabled = source._enabled[idx];

                info.Add(table);
            }

            return info;
        }

        #endregion
    }

    #endregion

    #region Holdout Tasks

    public class HoldoutTaskInfo_pre150
    {
        [XmlElement("HoldoutTask")]
        public HoldoutTask[] XmlTaskList
        {
            get { return _tasks.ToArray(); }
            set
            {
                if (value != null)
                {
                    _tasks = value.ToList();
                }
            }
        }

        private List<HoldoutTask> _tasks = new List<HoldoutTask>();

        /// <summary>
        /// A null source gives an empty HoldoutTaskInfo rather than null.
        /// </summary>
        public static explicit operator HoldoutTaskInfo(HoldoutTaskInfo_pre150 source)
        {
            HoldoutTaskInfo info = new HoldoutTaskInfo();

            if (source != null)
            {
                info.AddRange(source._tasks);
            }

            return info;
        }
    }

    #endregion

    #region Prohibited Combinations

    /// <summary>
    /// Reads a wrapper element whose children are each a serialized ProhibitedCombination; the type
    /// is only for loading, so WriteXml throws.
    /// </summary>
    public class ProhibitedCombinationInfo_pre150: IXmlSerializable
    {
        private readonly List<ProhibitedCombination> _prohibitions = new List<ProhibitedCombination>();

        public ProhibitedCombinationInfo_pre150()
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ProhibitedCombination));

            // The empty flag must be read before Read moves past the start tag. An empty element
            // has no end tag to consume, so the method returns right after.
            bool wasEmpty = reader.IsEmptyElement;
            reader.Read();

            if (wasEmpty)
                return;

            // Each pass deserializes one child and leaves the reader after it. The loop stops at
            // the wrapper's end tag, which ReadEndElement consumes so the caller's reader sits
            // past this element.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                var p = (ProhibitedCombination) serializer.Deserialize(reader);
                _prohibitions.Add(p);

                //read until the next element or endelement
                reader.MoveToContent();
            }

            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            throw new NotSupportedException();
        }

        public static explicit operator ProhibitedCombinationInfo(ProhibitedCombinationInfo_pre150 source)
        {
            ProhibitedCombinationInfo info = new ProhibitedCombinationInfo();
            if (source != null)
            {
                info.AddRange(source._prohibitions);
            }
            return info;
        }
    }

    #endregion

    #region Design Constraints

    public class DesignConstraintInfo_pre150
    {
        public AlternativeSpecificRuleInfo AlternativeSpecificRuleInfo { get; set; }

        public ProhibitedCombinationInfo_pre150 ProhibitionInfo { get; set; }

        public NullLevelProhibitionInfo NullLevelProhibitionInfo { get; set; }

        /// <summary>
        /// ProhibitionInfo goes through the conversion above, so a null there becomes an empty
        /// collection; the other two parts are passed on unchanged.
        /// </summary>
        public static explicit operator DesignConstraintInfo(DesignConstraintInfo_pre150 source)
        {
            return DesignConstraintInfo.Create(source.AlternativeSpecificRuleInfo, (ProhibitedCombinationInfo)source.ProhibitionInfo, source.NullLevelProhibitionInfo);
        }
    }

    #endregion

    #endregion
}

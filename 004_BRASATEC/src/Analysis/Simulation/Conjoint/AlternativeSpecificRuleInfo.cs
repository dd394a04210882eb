/*
 * Keeps an ordered list of rules and reads and writes them as XML by hand. Each rule ties one int,
 * PrimaryAttribute, to a sorted map from int keys to sorted sets of ints. AlternativeSpecificRule
 * writes PrimaryAttribute as an XML attribute and each map entry as a KeyValuePair element holding
 * a Key int and a Value int array, and its ReadXml reverses that. AlternativeSpecificRuleInfo
 * serializes each rule in index order through an XmlSerializer for AlternativeSpecificRule, which
 * calls back into the rule's own ReadXml and WriteXml. Rules are added only through AddRule, which
 * skips a rule object already in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using BRASATEC;
using System.Xml;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class AlternativeSpecificRule : IXmlSerializable
    {
        public int PrimaryAttribute { get; set; }
        /// <summary>
        /// Sorted on both levels, so WriteXml emits entries in ascending key order with ascending
        /// values, and the output is the same however the entries were added.
        /// </summary>
        public SortedDictionary<int, SortedSet<int>> ConditionalAttsByLevel { get; set; }

        public XmlSchema GetSchema()
        {
            // IXmlSerializable expects null here, since no schema is provided.
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer intSerializer = new XmlSerializer(typeof(int));
            XmlSerializer intarraySerializer = new XmlSerializer(typeof(int[]));
            // Moves the reader onto the rule's own element so GetAttribute reads that element's
            // attributes.
            reader.MoveToContent();
            // A missing attribute gives a null string, which Convert.ToInt32 turns into 0.
            PrimaryAttribute = Convert.ToInt32(reader.GetAttribute("PrimaryAttribute"));

            // Entries already in the map are kept and read entries are added to them, so a key
            // read twice, or one already present, makes Add throw.
            if (ConditionalAttsByLevel == null)
                ConditionalAttsByLevel = new SortedDictionary<int, SortedSet<int>>();
            // A self-closed element such as one carrying only PrimaryAttribute has no end tag, so
            // consuming the start tag is all that is needed and the map stays empty.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
            }
            else
            {
                reader.ReadStartElement();
                // parse the items in the list  
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    // Expects the layout WriteXml produces: KeyValuePair, then Key wrapping an
                    // XmlSerializer int, then Value wrapping an XmlSerializer int array.
                    reader.ReadStartElement("KeyValuePair");
                    reader.ReadStartElement("Key");
                    int key = (int)intSerializer.Deserialize(reader);
                    reader.ReadEndElement();
                    reader.ReadStartElement("Value");
                    int[] value = (int[])intarraySerializer.Deserialize(reader);
                    reader.ReadEndElement();
                    // The set is built from the array, so duplicates collapse and values are
                    // sorted; an array of 5, 2, 5 becomes the set 2, 5.
                    ConditionalAttsByLevel.Add(key, new SortedSet<int>(value));
                    reader.ReadEndElement();
                    // Skips whitespace so the loop test sees either the next KeyValuePair or the
                    // rule's end tag.
                    reader.MoveToContent();
                }
                // Consumes the rule's end tag so the calling reader resumes at the next sibling.
                reader.ReadEndElement(); // Read End Element to close Read.  
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer intSerializer = new XmlSerializer(typeof(int));
            XmlSerializer intarraySerializer = new XmlSerializer(typeof(int[]));
            // The serializer has already opened the rule's element, so the attribute must be
            // written before any child element.
            writer.WriteAttributeString("PrimaryAttribute", PrimaryAttribute.ToString());

            // A null map writes only the attribute, which ReadXml reads back as an empty map.
            if (ConditionalAttsByLevel != null)
            {
                foreach (int key in ConditionalAttsByLevel.Keys)
                {
                    writer.WriteStartElement("KeyValuePair");
                    writer.WriteStartElement("Key");
                    intSerializer.Serialize(writer, key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Value");
                    intarraySerializer.Serialize(writer, ConditionalAttsByLevel[key].AsArray());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
        }
    }

    public class AlternativeSpecificRuleInfo : IAlternativeSpecificRuleInfo, IXmlSerializable
    {
        /// <summary>
        /// List position is the index used by GetRule, SetRule and RemoveRule, and it is the order
        /// WriteXml uses.
        /// </summary>
        List<AlternativeSpecificRule> rules = new List<AlternativeSpecificRule>();

        public AlternativeSpecificRuleInfo() { }

        /// <summary>
        /// Copies the source's rules by adding the objects GetRule returns, so the new list holds
        /// those same objects rather than copies.
        /// </summary>
        public static AlternativeSpecificRuleInfo Create(IAlternativeSpecificRuleInfo altspecinfo = null)
        {
            var info = new AlternativeSpecificRuleInfo();

            if (altspecinfo != null)
            {
                for (int r = 0; r < altspecinfo.Count; r++)
                {
                    info.AddRule(altspecinfo.GetRule(r));
                }
            }

            return info;
        }

        public int Count
        {
            get { return rules.Count; }
        }

        public AlternativeSpecificRule GetRule(int idx)
        {
            // Only the upper bound is checked: an index at or past Count returns null, while a
            // negative index reaches the list indexer and throws.
            if (idx < rules.Count)
                return rules[idx];
            else
                return null;
        }

        public int AddRule(AlternativeSpecificRule rule)
        {
            // AlternativeSpecificRule does not override Equals, so Contains compares references,
            // and two rules with the same content can both be added. The result is the new index,
            // or -1 if the rule is already present.
            if (!rules.Contains(rule))
            {
                int idx = rules.Count;
                rules.Add(rule);
                return idx;
            }
            else
                return -1;
        }

        /// <summary>
        /// Bypasses the duplicate check in AddRule, and an index outside the list throws from the
        /// list indexer.
        /// </summary>
        public void SetRule(int idx, AlternativeSpecificRule rule)
        {
            rules[idx] = rule;
        }

        public bool RemoveRule(int idx)
        {
            if (idx < rules.Count)
            {
                // Rules after idx shift down by one, so indexes held by callers for those rules no
                // longer match.
                rules.RemoveAt(idx);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Adds each rule through AddRule, so a rule already held is not added again.
        /// </summary>
        public void AddRange(IEnumerable<AlternativeSpecificRule> source)
        {
            foreach (AlternativeSpecificRule rule in source)
                AddRule(rule);
        }

        /// <summary>
        /// Changing the list while it is being enumerated makes the enumerator throw
        /// InvalidOperationException.
        /// </summary>
        public IEnumerator<AlternativeSpecificRule> GetEnumerator()
        {
            return rules.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // Each child element is read through the rule's ReadXml, under the serializer's
            // default root name, which is the class name.
            XmlSerializer ruleSerializer = new XmlSerializer(typeof(AlternativeSpecificRule));
            // A self-closed container holds no rules, so one Read moves past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.Read();
                // parse the items in the list  
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    var temp = (AlternativeSpecificRule)ruleSerializer.Deserialize(reader);
                    // Each deserialized rule is a new object and so is never found by Contains,
                    // which means every rule in the XML is kept.
                    this.AddRule(temp);
                    reader.MoveToContent();
                }
                reader.ReadEndElement(); // Read End Element to close Read.  
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var ruleSerializer = new XmlSerializer(typeof(AlternativeSpecificRule));
            // Writes rules in index order, so ReadXml rebuilds the same order.
            for (int i = 0; i < this.Count; i++)
            {
                ruleSerializer.Serialize(writer, this.GetRule(i));
            }
        }
    }
}

/*
 * A prohibited combination is a jagged array of concepts, each an array of attribute and level
 * pairs. Its equality ignores the order of the concepts and the order of pairs within a concept.
 * ProhibitedCombinationInfo keeps an ordered list of combinations and uses that equality in
 * AddProhibition to skip one equal to a combination already held, both when adding directly and
 * when copying or reading XML. Each combination is written and read by an XmlSerializer for
 * ProhibitedCombination, which handles the public read-write Concepts property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Xml;
using BRASATEC;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    public class ProhibitedCombination : IEquatable<ProhibitedCombination>,
        IEqualityComparer<ProhibitedCombination>,
        IEqualityComparer<ProhibitedCombination.AttributeLevelPair[]>
    {
        public class AttributeLevelPair
        {
            public int Attribute { get; set; }
            public int Level { get; set; }
        }

        /// <summary>
        /// Each row is one concept; the order of rows carries no meaning for equality.
        /// </summary>
        public AttributeLevelPair[][] Concepts { get; set; }

        public int ConceptCount { get { return Concepts.RowCount(); } }

        public AttributeLevelPair[] this[int idx]
        {
            get { return this.Concepts[idx]; }
        }

        public override bool Equals(object obj)
        {
            var p = obj as ProhibitedCombination;
            if (p != null)
                return Equals(p);
            else
                return false;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Needs equal concept counts, and each concept here must match some concept in other. For
        /// example, concepts [(0,1),(1,2)] and [(0,2)] equal concepts [(0,2)] and [(1,2),(0,1)].
        /// </summary>
        public bool Equals(ProhibitedCombination other)
        {
            // not equal if the product count is different
            if (this.ConceptCount != other.ConceptCount)
                return false;

            for (int i = 0; i < this.ConceptCount; i++)
            {
                bool matchfound = false;
                for (var j = 0; j < other.ConceptCount; j++)
                {
                    // With two array arguments this call resolves to the array comparer overload
                    // below.
                    if (Equals(this.Concepts[i], other.Concepts[j]))
                        matchfound = true;
                }
                if (matchfound == false)
                    return false;
            }

            return true;
        }

        public bool Equals(ProhibitedCombination x, ProhibitedCombination y)
        {
            return x.Equals(y);
        }

        public int GetHashCode(ProhibitedCombination obj)
        {
            return obj.GetHashCode();
        }


        /// <summary>
        /// Needs equal lengths, and each pair in x must have a pair in y with the same attribute
        /// and level. So [(0,1),(2,3)] equals [(2,3),(0,1)].
        /// </summary>
        public bool Equals(ProhibitedCombination.AttributeLevelPair[] x, ProhibitedCombination.AttributeLevelPair[] y)
        {
            // not equal if product length is different
            if (x.Length != y.Length)
                return false;

            for (int i = 0; i < x.Length; i++)
            {
                if ((from p in y where p.Attribute == x[i].Attribute && p.Level == x[i].Level select p).Count() == 0)
                    return false;
            }

            return true;
        }

        public int GetHashCode(ProhibitedCombination.AttributeLevelPair[] obj)
        {
            return obj.GetHashCode();
        }
    }

    public class ProhibitedCombinationInfo : IProhibitedCombinationInfo, IXmlSerializable
    {
        const int NA = 0;
        const int AllLevels = -1;
        /// <summary>
        /// List position is the index used by GetProhibition, SetProhibition and RemoveProhibition,
        /// and it is the order WriteXml uses.
        /// </summary>
        List<ProhibitedCombination> lstProhibitions = new List<ProhibitedCombination>();

        public ProhibitedCombinationInfo() { }

        /// <summary>
        /// Copies go through AddProhibition, so combinations in the source that are equal under the
        /// order-free comparison collapse to the first one.
        /// </summary>
        public static ProhibitedCombinationInfo Create(IProhibitedCombinationInfo prohibinfo = null)
        {
            var info = new ProhibitedCombinationInfo();
            
            if (prohibinfo != null)
            {
                for (int p = 0; p < prohibinfo.Count; p++)
                {
                    info.AddProhibition(prohibinfo.GetProhibition(p));
                }
            }

            return info;
        }

        public int Count
        {
            get { return lstProhibitions.Count; }
        }

        public ProhibitedCombination GetProhibition(int idx)
        {
            // Only the upper bound is checked; a negative index reaches the list indexer and
            // throws.
            if (idx < lstProhibitions.Count)
                return lstProhibitions[idx];
            else
                return null;
        }

        public int AddProhibition(ProhibitedCombination prohibition)
        {
            // List.Contains uses IEquatable Equals, so a combination with the same concepts in
            // another order counts as present and the result is -1. Each call scans the whole
            // list.
            if (!lstProhibitions.Contains(prohibition))
            {
                int idx = lstProhibitions.Count;
                lstProhibitions.Add(prohibition);
                return idx;
            }
            else
                return -1;
        }

        /// <summary>
        /// Skips the duplicate check in AddProhibition, and an index outside the list throws from
        /// the list indexer.
        /// </summary>
        public void SetProhibition(int idx, ProhibitedCombination prohibition)
        {
                lstProhibitions[idx] = prohibition;
        }

        public bool RemoveProhibition(int idx)
        {
            if (idx < lstProhibitions.Count)
            {
                // Later prohibitions shift down by one, so indexes held by callers for them
                // change.
                lstProhibitions.RemoveAt(idx);
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Adds each prohibition through AddProhibition, so one equal to a prohibition already held
        /// is not added again.
        /// </summary>
        public void AddRange(IEnumerable<ProhibitedCombination> prohibitions)
        {
            foreach (ProhibitedCombination prohibition in prohibitions)
                AddProhibition(prohibition);
        }

        public IEnumerator<ProhibitedCombination> GetEnumerator()
        {
            return lstProhibitions.GetEnumerator();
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
            XmlSerializer proSerializer = new XmlSerializer(typeof(ProhibitedCombination));
            // A self-closed container holds no prohibitions, so one Read moves past it.
            if (reader.IsEmptyElement)
            {
                reader.Read();
            }
            else
            {
                reader.Read();
                // parse the items in the prohibited list  
                while (reader.NodeType != XmlNodeType.EndElement)
                {
                    var temp = (ProhibitedCombination)proSerializer.Deserialize(reader);
                    // Adding through AddProhibition drops any later combination in the XML that
                    // equals one already read.
                    this.AddProhibition(temp);
                    reader.MoveToContent();
                }
                // Consumes the container's end tag so the calling reader continues after it.
                reader.ReadEndElement(); // Read End Element to close Read.  
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            var proSerializer = new XmlSerializer(typeof(ProhibitedCombination));
            // Writes prohibitions in index order, so reading them back keeps that order.
            for (int i = 0; i < this.Count; i++)
            {
                proSerializer.Serialize(writer, this.GetProhibition(i));
            }
        }
    }
}

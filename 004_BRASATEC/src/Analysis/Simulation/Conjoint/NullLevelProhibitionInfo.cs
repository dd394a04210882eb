using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml;
using System.Xml.Schema;
using System.Globalization;
using BRASATEC;

namespace BRASATEC.Analysis.Simulation.Conjoint
{
    /// <summary>
    /// Holds an enforce flag, a minimum, a maximum and a sorted map from int to int, and writes
    /// them to XML as three attributes followed by one KeyValuePair per map entry in ascending key
    /// order. Create copies another instance into a new dictionary, so later edits to one do not
    /// change the other.
    /// </summary>
    public class NullLevelProhibitionInfo : INullLevelProhibitionInfo, IXmlSerializable
    {
        /// <summary>
        /// Starts as an empty map; the public setter can replace it, including with null, which
        /// WriteXml and ReadXml both handle.
        /// </summary>
        public SortedDictionary<int, int> NullLevelByAttribute { get; set; } = new SortedDictionary<int, int>();

        public NullLevelProhibitionInfo() { }

        public static NullLevelProhibitionInfo Create(INullLevelProhibitionInfo prohibinfo = null)
        {
            var info = new NullLevelProhibitionInfo();

            if (prohibinfo != null)
            {
                info.Enforce = prohibinfo.Enforce;
                info.Minimum = prohibinfo.Minimum;
                info.Maximum = prohibinfo.Maximum;
                // The new SortedDictionary copies the entries, but it throws if the source's map
                // is null.
                info.NullLevelByAttribute = new SortedDictionary<int, int>(prohibinfo.NullLevelByAttribute);
            }

            return info;
        }

        public bool Enforce { get; set; }
        public int Minimum { get; set; }
        public int Maximum { get; set; }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            XmlSerializer intSerializer = new XmlSerializer(typeof(int));
            reader.MoveToContent();
            // Reads the three attributes from the element itself. A missing Enforce gives false,
            // and a missing Minimum or Maximum gives 0.
            Enforce = Convert.ToBoolean(reader.GetAttribute("Enforce"), CultureInfo.InvariantCulture);
            Minimum = Convert.ToInt32(reader.GetAttribute("Minimum"));
            Maximum = Convert.ToInt32(reader.GetAttribute("Maximum"));
            // Entries already present are kept and read entries are added to them, so a key that
            // repeats makes Add throw.
            if (NullLevelByAttribute == null)
                NullLevelByAttribute = new SortedDictionary<int, int>();
            // A self-closed element has attributes but no entries, so consuming its start tag is
            // enough.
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
                    // Each entry is KeyValuePair, then Key and Value, each wrapping one
                    // XmlSerializer int.
                    reader.ReadStartElement("KeyValuePair");
                    reader.ReadStartElement("Key");
                    int key = (int)intSerializer.Deserialize(reader);
                    reader.ReadEndElement();
                    reader.ReadStartElement("Value");
                    int value = (int)intSerializer.Deserialize(reader);
                    reader.ReadEndElement();
                    NullLevelByAttribute.Add(key, value);
                    reader.ReadEndElement();
                    // Skips whitespace so the loop test sees the next entry or the end tag.
                    reader.MoveToContent();
                }
                // Consumes the element's end tag so the calling reader continues at the next
                // sibling.
                reader.ReadEndElement(); // Read End Element to close Read.  
            }
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            XmlSerializer intSerializer = new XmlSerializer(typeof(int));
            // The invariant culture writes True or False, which ReadXml parses back with the same
            // culture.
            writer.WriteAttributeString("Enforce", Enforce.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Minimum", Minimum.ToString());
            writer.WriteAttributeString("Maximum", Maximum.ToString());

            // A null map writes only the attributes, which ReadXml reads back as an empty map.
            if (NullLevelByAttribute != null)
            {
                foreach (int key in NullLevelByAttribute.Keys)
                {

                    writer.WriteStartElement("KeyValuePair");
                    writer.WriteStartElement("Key");
                    intSerializer.Serialize(writer, key);
                    writer.WriteEndElement();
                    writer.WriteStartElement("Value");
                    intSerializer.Serialize(writer, NullLevelByAttribute[key]);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
            }
        }
    }
}

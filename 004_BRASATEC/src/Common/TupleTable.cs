using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BRASATEC
{
    /// <summary>
    /// A table of values keyed by tuples. Each tuple holds one key per source, in the order of
    /// Sources (for example one level per participating attribute).
    /// </summary>
    public class TupleTable<TSource, TKey, TValue> : IXmlSerializable
    {
        // Serializers made with a root attribute are not cached by the framework.
        private static readonly XmlSerializer SourceSerializer = new XmlSerializer(typeof(TSource[]), new XmlRootAttribute("Sources"));

        private readonly Dictionary<TKey[], TValue> rows = new Dictionary<TKey[], TValue>(ArrayEqualityComparer<TKey>.Default);

        /// <summary>
        /// Used by the XmlSerializer.
        /// </summary>
        public TupleTable()
            : this(new TSource[0])
        {
        }

        public TupleTable(TSource[] sources)
        {
            Sources = sources;
        }

        /// <summary>
        /// Gets the sources, one per position of a tuple.
        /// </summary>
        public TSource[] Sources { get; private set; }

        /// <summary>
        /// Gets the number of keys in a tuple.
        /// </summary>
        public int KeyLength
        {
            get { return Sources.Length; }
        }

        /// <summary>
        /// Gets the number of tuples.
        /// </summary>
        public int Count
        {
            get { return rows.Count; }
        }

        public IEnumerable<TKey[]> Keys
        {
            get { return rows.Keys; }
        }

        public TValue this[TKey[] tuple]
        {
            get { return rows[tuple]; }
            set { rows[tuple] = value; }
        }

        public bool Remove(TKey[] tuple)
        {
            return rows.Remove(tuple);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            rows.Clear();

            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return;
            }

            reader.MoveToContent();
            Sources = (TSource[])SourceSerializer.Deserialize(reader);
            reader.MoveToContent();
            foreach (var entry in XmlDictionaryIO.Read<TKey[], TValue>(reader))
            {
                rows[entry.Key] = entry.Value;
            }
            reader.MoveToContent();
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            var namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            SourceSerializer.Serialize(writer, Sources, namespaces);
            writer.WriteStartElement("Tuples");
            XmlDictionaryIO.Write<TKey[], TValue>(writer, rows);
            writer.WriteEndElement();
        }
    }
}

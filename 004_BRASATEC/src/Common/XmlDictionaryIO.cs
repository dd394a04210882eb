using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace BRASATEC
{
    /// <summary>
    /// Reads and writes the entries of a keyed collection as XML: one Item element per entry,
    /// holding a Key and a Value element, each written by the XmlSerializer of its type.
    /// </summary>
    internal static class XmlDictionaryIO
    {
        // Serializers made with a root attribute are not cached by the framework, so they are
        // kept here, one pair per type.
        private static class Serializers<T>
        {
            public static readonly XmlSerializer Key = new XmlSerializer(typeof(T), new XmlRootAttribute("Key"));
            public static readonly XmlSerializer Value = new XmlSerializer(typeof(T), new XmlRootAttribute("Value"));
        }

        public static void Write<TKey, TValue>(XmlWriter writer, IEnumerable<KeyValuePair<TKey, TValue>> entries)
        {
            var keyserializer = Serializers<TKey>.Key;
            var valueserializer = Serializers<TValue>.Value;
            var namespaces = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
            foreach (var entry in entries)
            {
                writer.WriteStartElement("Item");
                keyserializer.Serialize(writer, entry.Key, namespaces);
                valueserializer.Serialize(writer, entry.Value, namespaces);
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Reads the Item elements inside the current element and leaves the reader after it.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> Read<TKey, TValue>(XmlReader reader)
        {
            var keyserializer = Serializers<TKey>.Key;
            var valueserializer = Serializers<TValue>.Value;
            var entries = new List<KeyValuePair<TKey, TValue>>();

            bool empty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (empty)
            {
                return entries;
            }

            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                reader.ReadStartElement("Item");
                reader.MoveToContent();
                var key = (TKey)keyserializer.Deserialize(reader);
                reader.MoveToContent();
                var value = (TValue)valueserializer.Deserialize(reader);
                reader.MoveToContent();
                reader.ReadEndElement();
                reader.MoveToContent();
                entries.Add(new KeyValuePair<TKey, TValue>(key, value));
            }
            reader.ReadEndElement();
            return entries;
        }
    }
}

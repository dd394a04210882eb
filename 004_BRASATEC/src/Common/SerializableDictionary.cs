using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BRASATEC
{
    /// <summary>
    /// A dictionary that the XmlSerializer can write and read: each entry becomes an Item
    /// element with a Key and a Value.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public SerializableDictionary()
        {
        }

        public SerializableDictionary(IDictionary<TKey, TValue> dictionary)
            : base(dictionary)
        {
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Clear();
            foreach (var entry in XmlDictionaryIO.Read<TKey, TValue>(reader))
            {
                this[entry.Key] = entry.Value;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlDictionaryIO.Write<TKey, TValue>(writer, this);
        }
    }
}

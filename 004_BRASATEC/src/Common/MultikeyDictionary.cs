using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace BRASATEC
{
    /// <summary>
    /// A dictionary keyed by a sequence of keys. Two keys are the same when they hold the same
    /// values in the same order, so a freshly built array finds an existing entry.
    /// </summary>
    public class MultikeyDictionary<TKey, TValue> : Dictionary<TKey[], TValue>, IXmlSerializable
    {
        private readonly int keylength;

        /// <summary>
        /// Creates a dictionary whose keys may have any length.
        /// </summary>
        public MultikeyDictionary()
            : base(ArrayEqualityComparer<TKey>.Default)
        {
        }

        /// <summary>
        /// Creates a dictionary whose keys all have the given length.
        /// </summary>
        public MultikeyDictionary(int keylength)
            : this()
        {
            this.keylength = keylength;
        }

        /// <summary>
        /// Gets or sets the value stored under the keys. Setting a key of another length than the
        /// one the dictionary was created with throws ArgumentException.
        /// </summary>
        public new TValue this[params TKey[] keys]
        {
            get
            {
                return base[keys];
            }
            set
            {
                if (keylength > 0 && keys.Length != keylength)
                {
                    throw new ArgumentException($"The key must hold {keylength} values.", nameof(keys));
                }
                base[keys] = value;
            }
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            Clear();
            foreach (var entry in XmlDictionaryIO.Read<TKey[], TValue>(reader))
            {
                this[entry.Key] = entry.Value;
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlDictionaryIO.Write<TKey[], TValue>(writer, this);
        }
    }
}

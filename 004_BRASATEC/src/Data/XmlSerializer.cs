using System.IO;
using System.Text;
using System.Xml;

namespace BRASATEC.Data
{
    /// <summary>
    /// Writes objects of type T to XML text and reads them back.
    /// </summary>
    public static class XmlSerializer<T>
    {
        /// <summary>
        /// Reads an object from XML text; defaultNamespace is the namespace of elements without
        /// one.
        /// </summary>
        public static T ReadFromString(string xml, string defaultNamespace = "")
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T), defaultNamespace);
            using (var reader = new StringReader(xml))
            {
                return (T)serializer.Deserialize(reader);
            }
        }

        /// <summary>
        /// Writes an object as XML text; defaultNamespace is the namespace given to its
        /// elements.
        /// </summary>
        public static string WriteToString(T obj, string defaultNamespace = "")
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T), defaultNamespace);
            var builder = new StringBuilder();
            using (var writer = XmlWriter.Create(builder, new XmlWriterSettings { Indent = true }))
            {
                serializer.Serialize(writer, obj);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes an object as an XML file; defaultNamespace is the namespace given to its
        /// elements.
        /// </summary>
        public static void WriteToFile(string path, T obj, string defaultNamespace = "")
        {
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(T), defaultNamespace);
            using (var writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                serializer.Serialize(writer, obj);
            }
        }
    }
}

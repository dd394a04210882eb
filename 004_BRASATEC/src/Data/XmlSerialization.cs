using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace BRASATEC.Data
{
    /// <summary>
    /// Reads objects saved by XmlSerializer&lt;T&gt; whose type is not known in advance. Each
    /// version of a saved format is its own class (e.g. Settings_v1_0_0, Settings_v1_5_0), and
    /// the XML's root element carries the class name, so a file reads back as the version it was
    /// written in; the caller then upgrades it.
    /// </summary>
    public static class XmlSerialization
    {
        /// <summary>
        /// Reads an XML file as an object of the calling assembly's class named by its root element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object ReadVersionedObjectFromFile(string path)
        {
            return ReadVersionedObject(File.ReadAllText(path), Assembly.GetCallingAssembly());
        }

        /// <summary>
        /// Reads XML text as an object of the calling assembly's class named by its root element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object ReadVersionedObjectFromString(string xml)
        {
            return ReadVersionedObject(xml, Assembly.GetCallingAssembly());
        }

        private static object ReadVersionedObject(string xml, Assembly assembly)
        {
            string root;
            using (var reader = XmlReader.Create(new StringReader(xml)))
            {
                reader.MoveToContent();
                root = reader.LocalName;
            }
            Type type = assembly.GetTypes().First(t => t.Name == root);
            var serializer = new System.Xml.Serialization.XmlSerializer(type);
            using (var reader = new StringReader(xml))
            {
                return serializer.Deserialize(reader);
            }
        }
    }
}

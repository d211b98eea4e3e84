/*
 * Serializes objects of type T to XML text and back with XmlSerializer; the file variants only
 * read or write that text with File.ReadAllText and File.WriteAllText.
 */
using System.Xml.Serialization;
using System.IO;

namespace VelroLor.Framework.Serialization
{
    /// <summary>
    /// Helper static class related to serialization.
    /// </summary>
    public static class SerializationHelper
    {
        public static string XmlSerialize<T>(T obj)
        {
            // The serializer is built for the declared type T, not the runtime type of obj.
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringWriter stringWriter = new StringWriter())
            {
                xmlSerializer.Serialize(stringWriter, obj);
                // The XML declaration names utf-16, since that is the encoding a StringWriter
                // reports.
                return stringWriter.ToString();
            }
        }

        public static void XmlSerializeToFile<T>(T obj, string filePath)
        {
            File.WriteAllText(filePath, XmlSerialize(obj));
        }

        public static T XmlDeserialize<T>(string xmlText)
        {
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            using (StringReader stringReader = new StringReader(xmlText))
            {
                return (T)xmlSerializer.Deserialize(stringReader);
            }
        }

        public static T XmlDeserializeFromFile<T>(string filePath)
        {
            return XmlDeserialize<T>(File.ReadAllText(filePath));
        }
    }
}

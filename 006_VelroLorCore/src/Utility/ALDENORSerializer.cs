using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Base of entities and data transfer classes: XML serialization without namespaces or declaration.
    /// </summary>
    public abstract class ALDENORSerializer
    {
        /// <summary>
        /// Deserializes an instance from its XML text with a serializer built for the concrete type.
        /// </summary>
        public static object DeserializeFromXml(string serializedXml, XmlSerializer typeSpecificXmlSerializer)
        {
            using (var memoryStream = new MemoryStream(Encoding.UTF8.GetBytes(serializedXml)))
            {
                return typeSpecificXmlSerializer.Deserialize(memoryStream);
            }
        }

        /// <summary>
        /// Serializes the instance into an XML fragment.
        /// </summary>
        protected string SerializeToXml(object entityInstance, XmlSerializer typeSpecificXmlSerializer)
        {
            var xmlNameSpaces = new XmlSerializerNamespaces();
            xmlNameSpaces.Add(string.Empty, string.Empty);
            var xmlStringWriter = new StringWriter();
            using (var xmlWriter = XmlWriter.Create(xmlStringWriter, new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true }))
            {
                typeSpecificXmlSerializer.Serialize(xmlWriter, entityInstance, xmlNameSpaces);
            }

            return xmlStringWriter.ToString();
        }
    }
}

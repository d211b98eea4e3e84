/*
 * Converts SOAP service reference definitions to and from XDocument form; deserializing also needs
 * the library carrier as context.
 */
using System.Xml.Linq;

using Renravel.Dal.Interface.DataCarrier.Project;

namespace MiriRa.WebService
{
    public interface ISoapServiceReferenceDefinitionXmlSerializer
    {
        ISoapServiceReferenceDefinition Deserialize(XDocument modelDefinitionXml, LibraryDco libraryDco);
        XDocument Serialize(ISoapServiceReferenceDefinition restServiceReferenceDefinition);
    }
}

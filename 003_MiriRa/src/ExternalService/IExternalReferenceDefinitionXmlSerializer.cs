/*
 * Serializes external reference definitions to XDocument and back. Reading also takes the library
 * the definition belongs to.
 */
#region

using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;

#endregion

namespace MiriRa.ExternalService
{
    public interface IExternalReferenceDefinitionXmlSerializer
    {
        IExternalReferenceDefinition Deserialize(XDocument modelDefinitionXml, LibraryDco library);

        XDocument Serialize(IExternalReferenceDefinition externalReferenceDefinition);
    }
}

/*
 * Converts external process definitions to and from XDocument. Deserializing always needs the
 * LibraryDco that owns the definition.
 */
#region

using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

#endregion

namespace MiriRa.ExternalService
{
    public interface IExternalProcessDefinitionXmlSerializer
    {
        IExternalProcessDefinition Deserialize(XDocument serializedExternalProcessDefinition, LibraryDco libraryDco);

        /// <summary>
        /// This overload also takes a ModelLoadContext alongside the XML and the library.
        /// </summary>
        IExternalProcessDefinition Deserialize(XDocument serializedExternalProcessDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext);

        XDocument Serialize(IExternalProcessDefinition externalProcessDefinition);
    }
}

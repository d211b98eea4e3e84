/*
 * Converts data transfer definitions to and from XDocument form, with deserialization tied to a
 * library and, in one overload, a ModelLoadContext. It also reads the originator model out of
 * serialized XML. IDependencyXmlSerializer adds an event for unprocessed dependencies.
 */
#region

using System.Xml.Linq;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

#endregion

namespace MiriRa.DataTransfer
{
    public interface IDataTransferDefinitionXmlSerializer : IDependencyXmlSerializer
    {
        IDataTransferDefinition Deserialize(XDocument serializedDataTransferDefinition, LibraryDco libraryDco,
            ModelLoadContext modelLoadContext);

        IDataTransferDefinition Deserialize(XDocument serializedDataTransferDefinition, LibraryDco libraryDco);

        IDataTransferOriginatorDefinition RetrieveOriginatorModel(XDocument serializedModelDefinition,
            out Identifier originatorId);

        XDocument Serialize(IDataTransferDefinition dataTransferDefinition);
    }
}

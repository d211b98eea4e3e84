using System.Xml.Linq;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Entity;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines methods to de-/serialize process definitions.
    /// </summary>
    public interface IProcessDefinitionXmlSerializer : IDependencyXmlSerializer
    {
        #region Methods

        /// <summary>
        ///     Deserializes the given process model based on the Xml document provided.
        /// </summary>
        /// <param name="serializedProcessDefinition">The xml document containing the serialized model definition.</param>
        /// <returns>The deserialized model definition.</returns>
        IProcessDefinition Deserialize(XDocument serializedProcessDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext);

        /// <summary>
        ///     Deserializes the given process model based on the Xml document provided.
        /// </summary>
        /// <param name="serializedProcessDefinition">The xml document containing the serialized model definition.</param>
        /// <returns>The deserialized model definition.</returns>
        IProcessDefinition Deserialize(XDocument serializedProcessDefinition, LibraryDco libraryDco);

        /// <summary>
        /// Builds the diagram from the process's stored XML; the operating context lets node
        /// references resolve.
        /// </summary>
        IProcessDiagramModel DeserializeProcessModel(IProcessDefinition processDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Reads the owner straight from the XML; ownerId comes back through the out parameter.
        /// </summary>
        IPropertiesProviderModelDefinition RetrieveOwnerModelDefinition(XDocument serializedProcessDefinition, out Identifier ownerId);

        /// <summary>
        /// When true, forwardProcessId holds the id of the process this one corrects.
        /// </summary>
        bool IsCorrectionProcess(XDocument serializedProcessDefinition, out Identifier forwardProcessId);

        /// <summary>
        ///     Serializes the given process definition.
        /// </summary>
        /// <param name="processDefinition">The model definition to be serialized.</param>
        /// <returns>The Xml document containing the serialized model definition.</returns>
        XDocument Serialize(IProcessDefinition processDefinition);

        #endregion
    }
}

using System.Xml.Linq;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Converts a view diagram model to and from the XML element that holds it.
    /// </summary>
    public interface IViewDiagramXmlSerializer
    {
        /// <summary>
        /// Transforms a diagram model from its XML representation to a @see ViewDiagramModel object
        /// </summary>
        /// <param name="serializedModel">The serialized representation of the diagram</param>
        /// <param name="ownerModelDefinition">The model definition which owns this diagram</param>
        /// <param name="containerElementName">The identifier of the xml element which contains the diagram model</param>
        /// <returns>An instance of @see ViewDiagramModel</returns>
        ViewDiagramModel DeserializeModel(XElement serializedModel, IModelDefinition ownerModelDefinition, string containerElementName);

        /// <summary>
        /// Transforms a diagram model from a @see ViewDiagramModel object to a bound XML element
        /// </summary>
        /// <param name="diagram">The view diagram model being serialized to XML</param>
        /// <returns>The resulting XML</returns>
        XElement SerializeModel(ViewDiagramModel diagram);
    }
}

using System.Collections.Generic;
using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

namespace MiriRa.View
{
    /// <summary>
    /// Describes the contract for something that serializes a diagram node
    /// </summary>
    public interface IViewDiagramNodeXmlSerializer
    {
        /// <summary>
        /// Deserializes a serialized element
        /// </summary>
        /// <param name="serializedElement">The serialized element</param>
        /// <param name="diagramModel">The diagram model</param>
        /// <returns>A view diagram node</returns>
        ViewDiagramNode Deserialize(XElement serializedElement, ViewDiagramModel diagramModel);

        /// <summary>
        /// Deserializes the field property values.
        /// </summary>
        /// <param name="serializedElement">The serialized element.</param>
        /// <param name="displayFieldDetails">The display fields.</param>
        /// <returns>
        /// A field value provider
        /// </returns>
        FieldValueCollection DeserializeFieldPropertyValues(XElement serializedElement, IList<ViewElementDisplayField> displayFieldDetails);

        /// <summary>
        /// Serializes a view diagram node
        /// </summary>
        /// <param name="viewDiagramNode">The view diagram node</param>
        /// <returns>The serialized element</returns>
        XElement Serialize(ViewDiagramNode viewDiagramNode);

        /// <summary>
        /// Serializes the field property values.
        /// </summary>
        /// <param name="fieldValueProvider">The field value provider.</param>
        /// <returns>The serialized fields</returns>
        XElement SerializeFieldPropertyValues(IViewElementFieldValueProvider fieldValueProvider);
    }
}

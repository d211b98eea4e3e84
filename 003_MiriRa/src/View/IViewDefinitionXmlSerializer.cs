using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

namespace MiriRa.View
{
    /// <summary>
    /// Provides a transformation utility which transforms a view definition to and from xml
    /// </summary>
    public interface IViewDefinitionXmlSerializer
    {
        /// <summary>
        /// Deserializes a serialized view definition into memory
        /// </summary>
        /// <param name="serializedViewDefinition">The view definition serialized as an @see XDocument</param>
        /// <param name="libraryDco">The library in which the view resides</param>
        /// <param name="modelLoadContext">The context by which this model is being loaded</param>
        /// <returns>A view definition in memory</returns>
        IViewDefinition Deserialize(XDocument serializedViewDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext);

        /// <summary>
        /// Deserializes a serialized view definition into memory
        /// </summary>
        /// <param name="serializedViewDefinition">The view definition serialized as an @see XDocument</param>
        /// <param name="libraryDco">The library in which the view resides</param>
        /// <returns>A view definition in memory</returns>
        IViewDefinition Deserialize(XDocument serializedViewDefinition, LibraryDco libraryDco);

        /// <summary>
        /// Serializes a view definition to an xml representation
        /// </summary>
        /// <param name="viewDefinition">An instance of some implementation of IViewDefinition</param>
        /// <returns>The view definition as an @see XDocument</returns>
        XDocument Serialize(IViewDefinition viewDefinition);
    }
}

using System.Xml.Linq;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Entity;

namespace MiriRa.View
{
    /// <summary>
    /// Provides a transformation utility which transforms a view element definition to and from xml
    /// </summary>
    public interface IViewElementDefinitionXmlSerializer : IDependencyXmlSerializer
    {
        /// <summary>
        /// Deserializes a serialized view element definition into memory
        /// </summary>
        /// <param name="serializedViewElementDefinition">The view element definition serialized as an @see XDocument</param>
        /// <param name="libraryDco">The library in which the view element definition resides</param>
        /// <param name="modelLoadContext">The context by which this model is being loaded</param>
        /// <returns>A view element definition in memory</returns>
        IViewElementDefinition Deserialize(XDocument serializedViewElementDefinition, LibraryDco libraryDco, ModelLoadContext modelLoadContext);

        /// <summary>
        /// Deserializes a serialized view element definition into memory
        /// </summary>
        /// <param name="serializedViewElementDefinition">The view element definition serialized as an @see XDocument</param>
        /// <param name="libraryDco">The library in which the view element definition resides</param>
        /// <returns>A view element definition in memory</returns>
        IViewElementDefinition Deserialize(XDocument serializedViewElementDefinition, LibraryDco libraryDco);

        /// <summary>
        /// Serializes a view element definition to an xml representation
        /// </summary>
        /// <param name="viewElementToSerialize">An instance of some implementation of IViewElementDefinition</param>
        /// <returns>The view element definition as an @see XDocument</returns>
        XDocument Serialize(IViewElementDefinition viewElementToSerialize);
    }
}

#region

using System.Collections.Generic;
using System.Xml.Linq;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;

#endregion

namespace MiriRa.Entity
{
    /// <summary>
    ///     Provides methods to serialize and deserialize entity definitions from and to xml.
    /// </summary>
    public interface IEntityDefinitionXmlSerializer : IDependencyXmlSerializer
    {
        /// <summary>
        /// Gets the list of actions to run after the serialozation is complete.
        /// </summary>
        Dictionary<IEntityDefinition, System.Action> PostDeserializationActions { get; }

        /// <summary>
        ///     Retrieves the source entity for an extended entity
        /// </summary>
        Identifier GetExtensionSourceId(ModelDefinitionDco entityDefinitionDco);

        /// <summary>
        ///     Takes an an Xml representation of an entity definition and converts it into a fully realized entity definition.
        /// </summary>
        /// <param name="serializedEntityDefinition">Serialized entity definition to convert.</param>
        /// <param name="libraryDco"></param>
        /// <param name="entityLookup">Collection of all defined entities.</param>
        IEntityDefinition Deserialize(XDocument serializedEntityDefinition, LibraryDco libraryDco,
            IDictionary<Identifier, IEntityDefinition> entityLookup);

        /// <summary>
        ///     Takes an an Xml representation of an entity definition and converts it into a fully realized entity definition.
        /// </summary>
        /// <param name="serializedEntityDefinition">Serialized entity definition to convert.</param>
        /// <param name="modelLoadContext"></param>
        /// <param name="libraryDco"></param>
        /// <param name="entityLookup">Collection of all defined entities.</param>
        IEntityDefinition Deserialize(XDocument serializedEntityDefinition, LibraryDco libraryDco,
            IDictionary<Identifier, IEntityDefinition> entityLookup,
            ModelLoadContext modelLoadContext);

        /// <summary>
        ///     Takes an entity definition and converts it into an xml representation.
        /// </summary>
        /// <param name="entityDefinition">Entity definition to convert.</param>
        XDocument Serialize(IEntityDefinition entityDefinition);
    }
}

using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.View
{
    /// <summary>
    /// Describes an object which represents a user-defined pack of view elements
    /// </summary>
    [ModelTypeAssociation(ModelType.ViewElementPack)]
    public interface IViewElementPackDefinition : IViewElementContainerDefinition
    {
        /// <summary>
        /// Gets or sets the view diagram model.
        /// </summary>
        ViewDiagramModel ViewDiagramModel { get; set; }

        /// <summary>
        /// Gets the properties for this view element pack definition
        /// </summary>
        ViewElementPackDefinitionProperties ViewElementPackDefinitionProperties { get; set; }

        /// <summary>
        /// Allows somebody to create an extension view element pack using this view element pack as a base.
        /// </summary>
        /// <param name="identifier">The identifier of the extension</param>
        /// <param name="libraryDco">The library of the extension</param>
        /// <param name="namespaceInfo">The namespace of the extension</param>
        /// <returns>The extension view element pack</returns>
        IExtendedViewElementPackDefinition CreateExtension(Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo);

        /// <summary>
        /// Allows somebody to create an extension view element pack using this view element pack as a base.
        /// </summary>
        /// <param name="extensionName">The name of the extension</param>
        /// <param name="identifier">The identifier of the extension</param>
        /// <param name="libraryDco">The library of the extension</param>
        /// <param name="namespaceInfo">The namespace of the extension</param>
        /// <returns>The extension view element pack</returns>
        IExtendedViewElementPackDefinition CreateExtension(string extensionName, Identifier identifier, LibraryDco libraryDco, NamespaceInfo namespaceInfo);
    }
}

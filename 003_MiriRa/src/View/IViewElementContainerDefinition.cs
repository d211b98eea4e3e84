using MiriRa.BoundedContext;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for things that can contain view elements
    /// </summary>
    public interface IViewElementContainerDefinition : IPropertiesProviderModelDefinition, INamespaceProvider
    {
        /// <summary>
        /// Gets the group name
        /// </summary>
        string GroupName { get; set; }

        /// <summary>
        /// Gets a value indicating whether this view element container is a preview
        /// </summary>
        bool IsPreview { get;}

        /// <summary>
        /// Gets the resources referenced
        /// </summary>
        ViewElementResourceReferenceCollection ResourceReferences { get; }

        /// <summary>
        /// Creates a new type instance from the receiver
        /// </summary>
        /// <returns>A type definition instance</returns>
        TypeDefinitionInstance CreateInstance();

        /// <summary>
        /// Returns a preview container definition
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The preview container definition</returns>
        IViewElementContainerDefinition CreatePreviewWrapper(IOperatingContext operatingContext);

        /// <summary>
        /// Removes a dependency
        /// </summary>
        /// <param name="dependency">The dependency to remove</param>
        void RemoveDependency(IModelDefinition dependency);

        /// <summary>
        /// Retrieves all the diagram nodes recursively
        /// </summary>
        /// <returns>A list of diagram nodes</returns>
        IEnumerable<ViewDiagramNode> RetrieveAllDiagramNodes();

        /// <summary>
        /// Retrieves a collection of the dependencies
        /// </summary>
        /// <returns>The dependencies</returns>
        IEnumerable<IModelDefinition> RetrieveDependencies();

        /// <summary>
        /// Retrieves the field property maps
        /// </summary>
        /// <returns>The field property maps</returns>
        IEnumerable<ViewElementDiagramNodeFieldPropertyMap> RetrieveFieldProperties();

        /// <summary>
        /// Retrieves the field value provider objects
        /// </summary>
        /// <param name="includeElementPackContents">Whether or not to include nodes from pack</param>
        /// <returns>The field value providers</returns>
        IEnumerable<IViewElementFieldValueProvider> RetrieveFieldValueProviders(bool includeElementPackContents);

        /// <summary>
        /// Retrieves the view element dependencies
        /// </summary>
        /// <returns>The hash set of view elements</returns>
        HashSet<IViewElementDefinition> RetrieveViewElementDependencies();

        /// <summary>
        /// Retrieves the view element pack dependencies
        /// </summary>
        /// <returns>The hash set of view element packs</returns>
        HashSet<IViewElementPackDefinition> RetrieveViewElementPackDependencies();
    }
}

using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.View
{
    /// <summary>
    /// Defines the behavior for services that provide access to view element containers
    /// </summary>
    public interface IViewElementContainerService<TModelDefinition>: IPropertiesProviderModelDefinitionServiceBase<TModelDefinition> where TModelDefinition: class, IViewElementContainerDefinition
    {
        /// <summary>
        /// Finds the aggregate translation keys for this library
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>A list of translation keys</returns>
        IList<string> FindAggregateTranslationKeys(IOperatingContext operatingContext);

        /// <summary>
        /// Finds the aggregate translation keys for the specified list of view element container definitions
        /// </summary>
        /// <param name="viewElementContainerDefinitions">The container definitions</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>A list of translation keys</returns>
        IList<string> FindAggregateTranslationKeys(IEnumerable<TModelDefinition> viewElementContainerDefinitions, IOperatingContext operatingContext);

        /// <summary>
        /// Finds the referenced view elements
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>A list of view elements</returns>
        IList<IViewElementDefinition> FindReferencedViewElements(IOperatingContext operatingContext);

        /// <summary>
        /// Finds the view element pack dependencies
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The dependencies as a dictionary</returns>
        IDictionary<TModelDefinition, HashSet<IViewElementPackDefinition>> FindViewElementPackDependencies(IOperatingContext operatingContext);

        /// <summary>
        /// Retrieves all the referenced web resources
        /// </summary>
        /// <param name="viewElementContainerDefinitions">The view element container definitions</param>
        /// <returns>The web resources used</returns>
        ViewElementResourceReferenceCollection RetrieveAllReferencedResources(IEnumerable<TModelDefinition> viewElementContainerDefinitions);
    }
}

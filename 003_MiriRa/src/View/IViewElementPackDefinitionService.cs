using System.Collections.Generic;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.View
{
    /// <summary>
    /// Provides access to a data persistence service for a user-defined view element pack definition
    /// </summary>
    public interface IViewElementPackDefinitionService : IViewElementContainerService<IViewElementPackDefinition>
    {
        /// <summary>
        /// Creates the missing element pack.
        /// </summary>
        /// <param name="missingModelId">The missing model identifier.</param>
        /// <param name="libraryDco">The library.</param>
        /// <param name="baseModelDefinition">The base model definition.</param>
        /// <returns>An invalid missing view element pack</returns>
        IViewElementPackDefinition CreateMissingElementPack(Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition = null);

        /// <summary>
        /// Finds the extension view element packs.
        /// </summary>
        /// <param name="viewElementPackDefinition">The view element pack definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The view element pack extensions</returns>
        IEnumerable<IViewElementPackDefinition> FindExtensions(IViewElementPackDefinition viewElementPackDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Persists the specified view element pack definition.
        /// </summary>
        /// <param name="changeLog">The view element pack definition.</param>
        void Persist(IViewElementPackDefinition changeLog);

        /// <summary>
        /// Retrieves the element packs in dependency order.
        /// </summary>
        /// <param name="elementPacks">The element packs.</param>
        /// <returns>The element packs in dependency order</returns>
        IList<IViewElementPackDefinition> RetrieveElementPacksInDependencyOrder(IEnumerable<IViewElementPackDefinition> elementPacks);

        /// <summary>
        /// Gets the element pack name.
        /// </summary>
        /// <param name="viewElementPackDefinitionDco">The view element pack definition DCO.</param>
        /// <returns>The element pack name</returns>
        string GetElementPackName(ModelDefinitionDco viewElementPackDefinitionDco);

        /// <summary>
        /// Determines whether the element pack has the updated state.
        /// </summary>
        /// <param name="updatedViewElementPackDefinition">The updated view element pack definition.</param>
        /// <returns><c>true</c> if the specified view element pack definition is modified; otherwise, <c>false</c>.</returns>
        bool IsViewElementPackModified(IViewElementPackDefinition updatedViewElementPackDefinition);
    }
}

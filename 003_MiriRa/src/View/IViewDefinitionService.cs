using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;

namespace MiriRa.View
{
    /// <summary>
    /// Provides access to a data persistence service for a user-defined view definition
    /// </summary>
    public interface IViewDefinitionService: IViewElementContainerService<IViewDefinition>
    {
        /// <summary>
        /// Creates a missing view placeholder
        /// </summary>
        /// <param name="missingModelId">The identifier of the model</param>
        /// <param name="libraryDco">The library</param>
        /// <returns>A missing view</returns>
        IViewDefinition CreateMissingView(Identifier missingModelId, LibraryDco libraryDco);

        /// <summary>
        /// Retrieves the default view
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The default view</returns>
        IViewDefinition RetrieveDefaultView(IOperatingContext operatingContext);

        /// <summary>
        /// Retrieves the default view count across all libraries in an application
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The count of default views</returns>
        int RetrieveDefaultViewCount(IOperatingContext operatingContext);

        /// <summary>
        /// Retrieves the default view names across all libraries in an application
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The default view names</returns>
        string RetrieveDefaultViewNames(IOperatingContext operatingContext);
    }
}

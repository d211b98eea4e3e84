using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Project;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for a compatibility service
    /// </summary>
    public interface IViewElementCompatibilityService : IModelDefinitionServiceBase<IViewElementCompatibility>
    {
        /// <summary>
        /// Finds the compatibility for the specified library
        /// </summary>
        /// <param name="libraryDefinition">The specified library</param>
        /// <returns>The compatibility</returns>
        IViewElementCompatibility FindCompatibility(ILibraryDefinition libraryDefinition);

        /// <summary>
        /// Finds the compatible view elements
        /// </summary>
        /// <param name="containerViewElementDefinition">The container view element</param>
        /// <param name="containerProperty">The container property</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>An enumerable of view elements</returns>
        IEnumerable<IViewElementDefinition> FindCompatibleViewElements(IViewElementDefinition containerViewElementDefinition, SimpleEntityDefinitionProperty containerProperty, IOperatingContext operatingContext);

        /// <summary>
        /// Determines whether there is at least one compatible view element
        /// </summary>
        /// <param name="containerViewElementDefinition">The container view element</param>
        /// <param name="containerProperty">The container property</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>true if there is; otherwise false</returns>
        bool HasCompatibleViewElements(IViewElementDefinition containerViewElementDefinition, SimpleEntityDefinitionProperty containerProperty, IOperatingContext operatingContext);

        /// <summary>
        /// Determine whether the specified view element definition is compatible with the specified container view element
        /// </summary>
        /// <param name="viewElementDefinition">The view element</param>
        /// <param name="containerViewElementDefinition">The container view element</param>
        /// <param name="containerProperty">The container property</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>true if it is; otherwise false</returns>
        bool IsViewElementCompatible(IViewElementDefinition viewElementDefinition, IViewElementDefinition containerViewElementDefinition, SimpleEntityDefinitionProperty containerProperty, IOperatingContext operatingContext);
    }
}

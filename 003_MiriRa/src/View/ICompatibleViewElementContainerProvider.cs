using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Entity;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for things that provide compatible view element containers
    /// </summary>
    public interface ICompatibleViewElementContainerProvider
    {
        /// <summary>
        /// Finds the compatible view elements
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The available view elements</returns>
        IEnumerable<IViewElementDefinition> FindCompatibleViewElements(IOperatingContext operatingContext);

        /// <summary>
        /// Determines whether the specified view diagram node is a compatible node
        /// </summary>
        /// <param name="potentialChildNode">The potential view diagram node</param>
        /// <param name="operatingContext">The operating context of the operation</param>
        /// <returns>true if it is; otherwise false</returns>
        bool IsCompatibleChildNode(ViewDiagramNode potentialChildNode, IOperatingContext operatingContext);

        /// <summary>
        /// Determines whether the specified view element is compatible with the container
        /// </summary>
        /// <param name="potentialChildViewElement">The potential child view element</param>
        /// <param name="operatingContext">The operating context of the operation</param>
        /// <returns>true if it is; otherwise false</returns>
        bool IsCompatibleChildViewElement(IViewElementDefinition potentialChildViewElement, IOperatingContext operatingContext);

        /// <summary>
        /// Determines whether this provider supports compatible children
        /// </summary>
        /// <param name="operatingContext">The operating context of the operation</param>
        /// <returns>true if it does; otherwise false</returns>
        bool SupportsCompatibleChildren(IOperatingContext operatingContext);
    }
}

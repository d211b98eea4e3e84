using System.Collections.Generic;
using MiriRa.Common;

namespace MiriRa.View
{
    /// <summary>
    /// Provides a node's display field details, their values, its name and its view element, and
    /// manages the node's dependencies.
    /// </summary>
    public interface IViewElementFieldValueProvider
    {
        /// <summary>
        /// Gets the display field details
        /// </summary>
        IEnumerable<ViewElementDisplayField> DisplayFieldDetails { get; }

        /// <summary>
        /// Gets or sets the display field values
        /// </summary>
        FieldValueCollection DisplayFieldValues { get; set; }

        /// <summary>
        /// Gets the name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the view element
        /// </summary>
        IViewElementDefinition ViewElement { get; }

        /// <summary>
        /// Removes a dependency
        /// </summary>
        /// <param name="dependency">The dependency to remove</param>
        void RemoveDependency(IModelDefinition dependency);

        /// <summary>
        /// Retrieves a collection of the dependencies
        /// </summary>
        /// <returns>The dependencies</returns>
        IEnumerable<IModelDefinition> RetrieveDependencies();
    }
}

using System.Collections.Generic;
using MiriRa.BoundedContext;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for generating code for a view
    /// </summary>
    public interface IViewCodeGenerator
    {
        /// <summary>
        /// Generates code for a view
        /// </summary>
        /// <param name="viewDefinition">The view</param>
        /// <param name="operatingContext">The operation context</param>
        /// <returns>The generated code</returns>
        string Generate(IViewDefinition viewDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Generates view for display when the viewElementContainerDefinition is a Preview
        /// </summary>
        /// <param name="viewElementContainerDefinition">The view element container definition</param>
        /// <param name="themeResources">The theme resources</param>
        /// <param name="operatingContext">The operation context</param>
        /// <param name="debugView">true to add debug features; otherwise false</param>
        /// <returns>The generated code</returns>
        string GenerateDisplay(IViewElementContainerDefinition viewElementContainerDefinition, IEnumerable<ThemeResource> themeResources, IOperatingContext operatingContext, bool debugView);
    }
}

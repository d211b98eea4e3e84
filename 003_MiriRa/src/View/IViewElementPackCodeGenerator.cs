using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for generating code for a view element pack definition
    /// </summary>
    public interface IViewElementPackCodeGenerator
    {
        /// <summary>
        /// Generates code for a view element pack definition
        /// </summary>
        /// <param name="viewElementPackDefinition">the view element pack</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The generated code</returns>
        string Generate(IViewElementPackDefinition viewElementPackDefinition, IOperatingContext operatingContext);
    }
}

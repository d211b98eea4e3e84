using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the behavior for generating code for a view element definition
    /// </summary>
    public interface IViewElementCodeGenerator
    {
        /// <summary>
        /// Generates code for a view element definition
        /// </summary>
        /// <param name="viewElementDefinition">The view element</param>
        /// <param name="operatingContext">The operating context of the operation</param>
        /// <returns>Generated code</returns>
        string Generate(IViewElementDefinition viewElementDefinition, IOperatingContext operatingContext);
    }
}

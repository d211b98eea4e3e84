using MiriRa.BoundedContext;

namespace MiriRa.ExternalService
{
    /// <summary>
    /// Offers code generation capabilities for an external process.
    /// </summary>
    public interface IExternalProcessCodeGenerator
    {
        /// <summary>
        /// Returns generated source code for the given external process definition.
        /// </summary>
        string Generate(IExternalProcessDefinition externalProcessDefinition, IOperatingContext operatingContext);
    }
}

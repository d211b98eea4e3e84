using MiriRa.BoundedContext;

namespace MiriRa.ExternalService
{
    /// <summary>
    /// Offers code generation capabilities for an external reference.
    /// </summary>
    public interface IExternalReferenceCodeGenerator
    {
        /// <summary>
        /// Returns generated source code for the given external reference.
        /// </summary>
        string Generate(IExternalReferenceDefinition externalReferenceDefinition, IOperatingContext operatingContext);
    }
}

using Renravel.Common;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Entity
{
    /// <summary>
    ///     A type that provides entity definition properties.
    /// </summary>
    public interface IPropertiesProviderModelDefinition : IModelDefinition, INamespaceProvider
    {
        /// <summary>
        /// Properties backed by processes.
        /// </summary>
        ProcessPropertyCollection ProcessProperties { get; }

        /// <summary>
        /// All properties of the model.
        /// </summary>
        EntityDefinitionPropertyCollection Properties { get; }

        /// <summary>
        /// The namespace used for the model's properties.
        /// </summary>
        NamespaceInfo PropertyNamespace { get; }
    }
}

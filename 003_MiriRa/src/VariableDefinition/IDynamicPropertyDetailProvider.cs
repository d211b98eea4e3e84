using Renravel.Common.Identifiers;

namespace MiriRa.VariableDefinition
{
    /// <summary>
    /// Specifies the information needed to complete property details for a specific Entity Property for dynamic entity resolution
    /// </summary>
    public interface IDynamicPropertyDetailProvider
    {
        /// <summary>
        /// Gets the identifier of the property
        /// </summary>
        Identifier Id { get; }

        /// <summary>
        /// Gets the name of the property
        /// </summary>
        string Name { get; }
    }
}

/*
 * Identifies a service endpoint input by its variable definition's identifier.
 */
using Renravel.Common.Identifiers;

namespace MiriRa.VariableDefinition
{
    public interface IRestServiceEndpointInputVariableDefinition
    {
        Identifier VariableDefinitionId { get; }
    }
}

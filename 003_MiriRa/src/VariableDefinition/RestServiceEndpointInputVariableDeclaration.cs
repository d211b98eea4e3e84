/*
 * Wraps one variable definition id as an input declaration of a REST service endpoint, holding it
 * unchanged after construction.
 */
using Renravel.Common.Identifiers;

namespace MiriRa.VariableDefinition
{
    public class RestServiceEndpointInputVariableDeclaration : IRestServiceEndpointInputVariableDefinition
    {
        public Identifier VariableDefinitionId
        {
            get; private set;
        }

        public RestServiceEndpointInputVariableDeclaration(Identifier variableDefinitionId)
        {
            VariableDefinitionId = variableDefinitionId;
        }
    }
}

using System.Collections.Generic;
using System.Collections.Specialized;
using Renravel.Common.Identifiers;

namespace MiriRa.VariableDefinition
{
    /// <summary>
    /// Specifies a collection of @see IRestServiceEndpointInputVariableDefinition objects which identify the variables
    /// passed as input into a service endpoint
    /// </summary>
    public interface IRestServiceEndpointInputVariableDefinitionCollection : IEnumerable<IRestServiceEndpointInputVariableDefinition>, INotifyCollectionChanged
    {
        /// <summary>
        /// Adds a new service input variable to the collection by id
        /// </summary>
        /// <param name="variableDefinitionId">Id of the variable</param>
        void AddVariableDefinition(Identifier variableDefinitionId);
    }
}

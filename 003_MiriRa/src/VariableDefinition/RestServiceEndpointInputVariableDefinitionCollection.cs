/*
 * Keeps an ordered list of endpoint input declarations and raises CollectionChanged with an Add
 * action after each insert. Each id is wrapped in a RestServiceEndpointInputVariableDeclaration
 * before it is stored. Both add paths log any exception with context and rethrow it. Handlers
 * receive the same declaration instances that were stored.
 */
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace MiriRa.VariableDefinition
{
    public class RestServiceEndpointInputVariableDefinitionCollection : IRestServiceEndpointInputVariableDefinitionCollection
    {
        /// <summary>
        /// Insertion order is kept; enumeration goes straight over this list.
        /// </summary>
        readonly IList<IRestServiceEndpointInputVariableDefinition> _restServiceEndpointInputVariables;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public RestServiceEndpointInputVariableDefinitionCollection()
        {
            _restServiceEndpointInputVariables = new List<IRestServiceEndpointInputVariableDefinition>();
        }
        
        /// <summary>
        /// Chaining to this() creates the list before AddRangeVariableDefinitions appends to it.
        /// </summary>
        public RestServiceEndpointInputVariableDefinitionCollection(IEnumerable<Identifier> variableDefinitionIds) : this()
        {
            AddRangeVariableDefinitions(variableDefinitionIds);
        }

        public IEnumerator<IRestServiceEndpointInputVariableDefinition> GetEnumerator()
        {
            return _restServiceEndpointInputVariables.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Existing entries with the same id are dropped first, so adding id X twice leaves one
        /// declaration for X, placed last. Only an Add event is raised, not one for the removal.
        /// </summary>
        public void AddVariableDefinition(Identifier variableDefinitionId)
        {
            try
            {
                // The predicate compares ids with Equals, so entries match by id value, not by
                // declaration instance.
                _restServiceEndpointInputVariables.RemoveWhere(currentInputVariable => currentInputVariable.VariableDefinitionId.Equals(variableDefinitionId));

                var variableDefinition = new RestServiceEndpointInputVariableDeclaration(variableDefinitionId);
                _restServiceEndpointInputVariables.Add(variableDefinition);

                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, variableDefinition));
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding Variable Definition [{0}] to Rest Service Endpoint Input Collection", variableDefinitionId);
                throw;
            }
        }

        public void AddRangeVariableDefinitions(IEnumerable<Identifier> variableDefinitionIds)
        {
            try
            {
                // ToList builds the declarations once. A lazy Select would create new instances on
                // each enumeration, so the stored items and the items in the event would differ. A
                // null sequence fails here and is logged and rethrown. An empty sequence still
                // raises an event with an empty list.
                var newDeclarations = variableDefinitionIds.Select(variableDefinitionId => new RestServiceEndpointInputVariableDeclaration(variableDefinitionId)).ToList();

                _restServiceEndpointInputVariables.AddRange(newDeclarations);

                // The event reports each stored declaration as a changed item.
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, (IList)newDeclarations));
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding Variable Definitions to Rest Service Endpoint Input Collection");
                throw;
            }
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            // Copying the delegate first means a handler that unsubscribes between the null check
            // and the call cannot cause a null invocation.
            var eventRaiser = CollectionChanged;
            if (eventRaiser != null)
            {
                eventRaiser(this, eventArgs);
            }
        }     
    }
}

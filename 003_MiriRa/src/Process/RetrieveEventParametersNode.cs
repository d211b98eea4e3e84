/*
 * Implements the "Get Inputs" process node, which records which target variable expressions
 * receive which input variables of the process referenced by ProcessProperty. AddParameterMapping
 * finds an input by member name, registers this node as the assignment origin of the target
 * variable with that input's data type, and stores the parsed target expression against the
 * input's Id. RetrieveParameterMappings resolves those Ids back to variable definitions.
 * RemoveAllParameterMappings, which Dispose also calls, undoes the origins and empties the map.
 * Adding or retrieving mappings dereferences ProcessProperty, and the property setters raise a
 * DefaultNodeText change along with their own name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;
using Mindscape.WpfDiagramming;

namespace MiriRa.Process
{
    public sealed class RetrieveEventParametersNode : NestableNode, IProcessExecutionNode
    {
        #region private members

        /// <summary>
        /// Keys are parsed target variable expressions and values are input variable Ids, so each
        /// definition is looked up again at retrieval time.
        /// </summary>
        private readonly Dictionary<IExpression, Identifier> parameterMappings;
        private ProcessEntityDefinitionProperty processProperty;
        private IEntityDefinition entityDefinition;
        private IExpression uiEventVariable;

        #endregion

        #region Public Properties

        public ProcessEntityDefinitionProperty ProcessProperty
        {
            get { return processProperty; }
            set
            {
                // Assigning an equal value returns early, so no change notifications are raised.
                if (Equals(processProperty, value))
                {
                    return;
                }

                processProperty = value;
                // DefaultNodeText is notified as well because it is built from this property's
                // name.
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("ProcessProperty");
            }
        }

        #endregion

        #region Overrides of ProcessNodeBase

        public override string FriendlyName
        {
            get { return "Get Inputs"; }
        }

        public override string DefaultNodeText
        {
            get
            {
                // The detailed sentence appears only when all three values are set; if any of them
                // is null, the text falls back to "Get Inputs".
                return EntityDefinition != null && ProcessProperty != null && UiEventVariable != null
                           ? string.Format("Get parameters using {0} from event {1} using event instance {2}",
                                           EntityDefinition.Name,
                                           ProcessProperty.Name,
                                           UiEventVariable)
                           : FriendlyName;
            }
        }

        #endregion

        #region Properties

        public IEntityDefinition EntityDefinition
        {
            get { return entityDefinition; }
            set
            {
                if (Equals(entityDefinition, value))
                {
                    return;
                }

                entityDefinition = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("EntityDefinition");
            }
        }

        public IExpression UiEventVariable
        {
            get { return uiEventVariable; }
            set
            {
                if (Equals(uiEventVariable, value))
                {
                    return;
                }

                uiEventVariable = value;
                OnPropertyChanged("DefaultNodeText");
                OnPropertyChanged("UiEventVariable");
            }
        }

        #endregion

        /// <summary>
        /// Used without a diagram context: only the mapping table is created, and no connection
        /// points are added.
        /// </summary>
        public RetrieveEventParametersNode()
        {
            parameterMappings = new Dictionary<IExpression, Identifier>();
        }

        public RetrieveEventParametersNode(IProcessDiagramContext diagramContext) : base(diagramContext)
        {
            parameterMappings = new Dictionary<IExpression, Identifier>();
            CreateConnectionPoints();
        }

        #region IProcessExecutionNode implementation

        public Dictionary<IExpression, IVariableDefinition> RetrieveParameterMappings()
        {
            try
            {
                var mappedVariables = new Dictionary<IExpression, IVariableDefinition>();
                foreach (var kvp in parameterMappings)
                {
                    // The process's input variables are fetched once per mapping, and an Id that
                    // matches no input is stored with a null definition.
                    var paramVariable = ProcessProperty.ProcessDefinition.RetrieveInputVariables()
                                                       .FirstOrDefault(input => input.Id == kvp.Value);
                    mappedVariables.Add(kvp.Key, paramVariable);
                }
                return mappedVariables;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving parameter mappings for [{0}]", this);
                throw;
            }
        }

        public override void Dispose()
        {
            try
            {
                RemoveAllParameterMappings();
                // The mapping origins are removed from the diagram context before the base
                // disposal runs.
                base.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing [{0}]", this);
                throw;
            }
        }

        public void AddParameterMapping(string targetVariableName, string sourceParameterName)
        {
            try
            {
                Guard.EmptyArgument(targetVariableName, "targetVariableName");
                Guard.EmptyArgument(sourceParameterName, "sourceParameterName");
                // ProcessProperty is dereferenced right after this check.
                Guard.State(ProcessProperty == null, "Process property has not been setup yet");

                var inputs = ProcessProperty.ProcessDefinition.RetrieveInputVariables();
                // When there are no inputs, or none has sourceParameterName as its MemberName, the
                // call does nothing and adds no mapping.
                if (inputs.IsNotEmpty())
                {
                    var variableDefinition =
                        inputs.FirstOrDefault(variableDef => variableDef.MemberName == sourceParameterName);
                    if (variableDefinition != null)
                    {
                        // The origin is updated first and the mapping is stored afterwards;
                        // Dictionary.Add throws if an equal expression key is already present, and
                        // the exception is then logged and rethrown.
                        DiagramContext.UpdateVariableAssignmentOrigin(this, null, targetVariableName, variableDefinition.DataType);
                        parameterMappings.Add(DiagramContext.ParseExpression(targetVariableName), variableDefinition.Id);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding parameter mapping from [{0}] to node [{1}] on node [{2}]", sourceParameterName, targetVariableName, this);
                throw;
            }
        }

        public void RemoveAllParameterMappings()
        {
            try
            {
                if (parameterMappings != null)
                {
                    // Each stored target expression has its origin removed, and the table is
                    // cleared only after the loop, since changing a Dictionary while enumerating
                    // its keys throws.
                    foreach (var parameterMapping in parameterMappings.Keys)
                    {
                        DiagramContext.RemoveVariableAssignmentOrigin(this, parameterMapping);
                    }
                    parameterMappings.Clear();
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all parameter mappings in [{0}]", this);
                throw;
            }
        }

        #endregion

        #region Overrides of ProcessNodeBase

        public override void Accept(IProcessNodeVisitor processNodeVisitor)
        {
            try
            {
                // Dispatches to the visitor overload for this node type, and any failure is logged
                // and rethrown.
                processNodeVisitor.Visit(this);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing [{0}]", this);
                throw;
            }
        }
        #endregion
    }
}

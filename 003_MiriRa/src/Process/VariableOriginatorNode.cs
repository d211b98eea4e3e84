/*
 * Base for nodes whose result is assigned to a variable. It keeps the diagram context's record of
 * which node assigns each variable in step with the node's target and with the data type the
 * subclass reports through GetDataType. Register and unregister change the target; UpdateDataType
 * re-records the same target after the type changes. Each path first removes the node's old record
 * and adds a new one only when a name and a non-null type exist.
 */
using System;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public abstract class VariableOriginatorNode : NestableNode, IVariableOriginatorNode
    {
        protected abstract TypeDefinition.ITypeDefinition GetDataType();

        /// <summary>
        /// Null until a name is registered; changed only by the register and unregister methods.
        /// </summary>
        public IExpression TargetVariable { get; private set; }
        public ITypeDefinition EffectiveDataType => GetDataType();

        protected VariableOriginatorNode(IProcessDiagramContext diagramContext)
                : base(diagramContext)
        {
        }

        protected VariableOriginatorNode()
        {
        }

        public void RegisterTargetVariableFromName(string variableName)
        {
            try
            {
                // The branches differ only in the previous name passed: null on first
                // registration, the old expression's text afterwards.
                if (TargetVariable == null)
                {
                    // The context record is updated before the name is parsed, so a parse failure
                    // leaves the record changed while TargetVariable keeps its old value.
                    UpdateDestinationVariable(null, variableName);
                    TargetVariable = DiagramContext.ParseExpression(variableName);
                }
                else
                {
                    UpdateDestinationVariable(TargetVariable.ToString(), variableName);
                    TargetVariable = DiagramContext.ParseExpression(variableName);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "registering variable [{0}]", variableName);
                throw;
            }
        }

        public void UnregisterTargetVariable()
        {
            try
            {
                // Convert.ToString turns a null target into an empty string. Passing null as the
                // new name makes this a pure removal.
                UpdateDestinationVariable(Convert.ToString(TargetVariable), null);
                TargetVariable = null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "unregistering variable [{0}]");
                throw;
            }
        }

        /// <summary>
        /// Both expressions are reduced to text, with null becoming an empty string, and handled by
        /// the string overload.
        /// </summary>
        protected void UpdateDestinationVariable(IExpression originalVariableExpression, IExpression newVariableExpression)
        {
            UpdateDestinationVariable
                (
                    Convert.ToString(originalVariableExpression),
                    Convert.ToString(newVariableExpression)
                );
        }

        protected void UpdateDestinationVariable(string originalVariableName, string newVariableName)
        {
            // Removal always runs first, so a node is never recorded under both its old and new
            // names.
            DiagramContext.RemoveVariableAssignmentOrigin(this, originalVariableName);

            // A null or empty new name, as in unregistering, ends after the removal.
            if (newVariableName.IsNullOrEmpty()) return;
            var resultDataType = GetDataType();
            // Without a data type the variable stays unrecorded until UpdateDataType runs once a
            // type is available.
            if (resultDataType == null)
                return;

            // Null is passed as the previous name because the old record was already removed
            // above.
            DiagramContext.UpdateVariableAssignmentOrigin(this, null, newVariableName, resultDataType);
        }

        protected void UpdateDataType()
        {
            // Re-records the current target under a newly computed type. For a target "total"
            // whose type changed, the old "total" record is removed and "total" is added again
            // with the new type.
            DiagramContext.RemoveVariableAssignmentOrigin(this, TargetVariable);
            if (TargetVariable.IsNullOrEmpty())
                return;

            var resultDataType = GetDataType();
            if (resultDataType == null)
                return;

            var targetExpression = TargetVariable.ToString();
            DiagramContext.UpdateVariableAssignmentOrigin
                    (
                        this,
                        targetExpression,
                        targetExpression,
                        resultDataType
                    );
        }
    }
}

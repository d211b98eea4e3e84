using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.Validation;
using System;
using System.Linq;

namespace MiriRa.Process
{
     /// <summary>
     /// Defines a type of <see cref="LookupNode"/> that results in a variable assignment
     /// from its lookup operation. Since these types of nodes have lookup results that
     /// need to be assigned to a variable, the type can be leveraged to provide
     /// common functionality to all node types that need this behavior.
     /// </summary>
    public abstract class VariableOriginatingLookupNode : LookupNode, IVariableOriginatorNode
    {
        #region Properties


        /// <summary>
        /// Gets the variable the value of the lookup will be assigned to after the lookup is performed.
        /// </summary>
        public IExpression TargetVariable { get; private set; }

        /// <summary>
        /// Gets or sets the expression limiting the number of results returned by the lookup.
        /// </summary>
        public IExpression MaximumResults
        {
            get { return maximumResults; }
            set
            {
                // Property-change notification is only raised when the value actually changes, so
                // rebinding the same expression does not mark the node dirty.
                if (Equals(maximumResults, value))
                    return;

                maximumResults = value;
                OnPropertyChanged("MaximumResults");
            }
        }
        private IExpression maximumResults;

        public ResultType ResultType
        {
            get { return resultType; }
            set
            {
                // An unchanged result type returns early so it does not re-register the target
                // variable with the diagram context.
                if (resultType == value)
                    return;

                resultType = value;
                OnPropertyChanged("ResultType");
                // The variable's registered type comes from EffectiveDataType, which can depend on
                // the result type. Passing the same variable as both old and new re-registers it
                // under the type for the new result type.
                UpdateDestinationVariable(TargetVariable, TargetVariable);
            }
        }
        private ResultType resultType;

        #endregion

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of the <see cref="LookupNode"/> base class.
        /// </summary>
        /// <param name="diagramContext">The <see cref="IProcessDiagramContext"/> of the node.</param>
        protected VariableOriginatingLookupNode(IProcessDiagramContext diagramContext)
            : base(diagramContext)
        {
            CreateConnectionPoints();
        }

        /// <summary>
        /// Instantiates a new instance of the <see cref="LookupNode"/> base class
        /// </summary>
        protected VariableOriginatingLookupNode()
        {
        }

        #endregion

        /// <summary>
        /// Removes the variable assigned from the lookup at deserialization.
        /// </summary>
        public void UnregisterTargetVariable()
        {
            try
            {
                // The diagram context must drop this node as the variable's origin before the
                // reference is cleared. Once TargetVariable is null, the old name is no longer
                // available to remove.
                UpdateDestinationVariable(Convert.ToString(TargetVariable), null);
                TargetVariable = null;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "unregistering variable [{0}]", TargetVariable);
                throw;
            }
        }

        /// <summary>
        /// Loads and registers the variable the lookup result
        /// will be assigned to based upon named of the variable.
        /// </summary>
        /// <param name="variableName">The name of the variable.</param>
        public void RegisterTargetVariableFromName(string variableName)
        {
            try
            {
                // Both branches parse the same new name. The difference is that a first
                // registration has no previous origin to remove, so null is passed as the original
                // name.
                if (TargetVariable == null)
                {
                    UpdateDestinationVariable((string) null, variableName);
                    TargetVariable = DiagramContext.ParseExpression(variableName);
                }
                else
                {
                    UpdateDestinationVariable(Convert.ToString(TargetVariable), variableName);
                    TargetVariable = DiagramContext.ParseExpression(variableName);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "registering variable [{0}]", variableName);
                throw;
            }
        }

        /// <summary>
        /// Disposes of the node by removing the variables assigned by the node.
        /// </summary>
        public override void Dispose()
        {
            try
            {
                // The origin is removed before base disposal, while DiagramContext is still
                // reachable from this node.
                DiagramContext.RemoveVariableAssignmentOrigin(this, TargetVariable);
                base.Dispose();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Updates the variable assigned by the node.
        /// </summary>
        /// <param name="originalVariableExpression">The original variable assigned by the node.</param>
        /// <param name="newVariableExpression">The new variable to assigned by the node.</param>
        protected void UpdateDestinationVariable(IExpression originalVariableExpression, IExpression newVariableExpression)
        {
            // Convert.ToString turns a null expression into an empty string. The string overload
            // then skips registration for an empty new name but still removes the original.
            UpdateDestinationVariable(Convert.ToString(originalVariableExpression), Convert.ToString(newVariableExpression));
        }

        /// <summary>
        /// Updates the variable assigned by the node.
        /// </summary>
        /// <param name="originalVariableName">The original variable assigned by the node.</param>
        /// <param name="newVariableName">The new variable to assigned by the node.</param>
        protected void UpdateDestinationVariable(string originalVariableName, string newVariableName)
        {
            // Update the original assigned variable to not have been assigned by this node
            DiagramContext.RemoveVariableAssignmentOrigin(this, originalVariableName);

            // As long as the new variable is not null or empty
            if (!string.IsNullOrWhiteSpace(newVariableName))
            {
                // Assign the variable based upon the result type expected from the lookup operation
                var type = EffectiveDataType;

                // With no effective data type, the old origin is removed but no new one is added,
                // so the variable is left without an origin from this node.
                if (type != null)
                    DiagramContext.UpdateVariableAssignmentOrigin(this, originalVariableName, newVariableName, type);
            }
        }
    }
}

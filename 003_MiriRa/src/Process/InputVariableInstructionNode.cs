/*
 * Instruction node that collects variable definitions keyed by member name. Callers fill it
 * through AddVariable, and visitors reach it through Accept.
 */
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public class InputVariableInstructionNode : InstructionNodeBase, IInputVariableInstructionNode
    {
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            try
            {
                // The cast selects the visitor's IInputVariableInstructionNode overload. Any
                // exception from the visitor is logged with this node and rethrown.
                visitor.Visit((IInputVariableInstructionNode)this);
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing instruction node [{0}]", this);
                throw;
            }
        }

        public void AddVariable(IVariableDefinition variableDefinition)
        {
            try
            {
                // Dictionary.Add throws if the member name is null or is already present. A null
                // definition fails on the member access. Each failure is logged and rethrown, so a
                // duplicate name stops the caller rather than overwriting the earlier definition.
                VariableDefinitionCollection.Add(variableDefinition.MemberName, variableDefinition);
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "adding variable [{0}] to instruction node [{1}]", variableDefinition, this);
                throw;
            }
        }

        #region Properties


        public bool RetrievePageVersion { get; set; }

        /// <summary>
        /// Gets or sets the variable definition.
        /// </summary>
        /// <value>The variable definition.</value>
        public IDictionary<string, IVariableDefinition> VariableDefinitionCollection { get; set; }

        #endregion

        #region Constructors

        public InputVariableInstructionNode()
        {
            VariableDefinitionCollection = new Dictionary<string, IVariableDefinition>();
        }

        #endregion
    }
}

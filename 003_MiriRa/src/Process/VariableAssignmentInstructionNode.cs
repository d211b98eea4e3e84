using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    /// Instruction step that assigns a value to a variable. It carries both an expression and a
    /// verbatim value; the shown code does not choose between them.
    /// </summary>
    public class VariableAssignmentInstructionNode : InstructionNodeBase, IVariableAssignmentInstructionNode
    {
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            try
            {
                // The cast selects the variable assignment overload of Visit.
                visitor.Visit((IVariableAssignmentInstructionNode)this);
            }
            catch (System.Exception ex)
            {
                ExceptionLogger.LogException(ex, "processing instruction node [{0}]", this);
                throw;
            }
        }

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        /// <value>The expression.</value>
        public IExpression Expression { get; set; }

        /// <summary>
        /// Gets or sets the variable definition.
        /// </summary>
        /// <value>The variable definition.</value>
        public IVariableDefinition VariableDefinition { get; set; }

        /// <summary>
        /// Gets or sets the verbatim value.
        /// </summary>
        /// <value>The verbatim value.</value>
        public string VerbatimValue { get; set; }

        #region Constructors

        public VariableAssignmentInstructionNode()
        {
        }

        #endregion
    }
}

using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines the API for a VariableAssignmentInstructionNode.
    /// </summary>
    public interface IVariableAssignmentInstructionNode : IInstructionNode
    {
        #region Properties

        /// <summary>
        /// Value assigned to VariableDefinition.
        /// </summary>
        IExpression Expression { get; set; }

        IVariableDefinition VariableDefinition { get; set; }

        /// <summary>
        ///     Gets or sets the text equivalent of the variable assignment for edit-box display
        /// </summary>
        string VerbatimValue { get; set; }

        #endregion
    }
}

/*
 * Describes a repeat instruction by a loop expression, a LoopType choosing the kind of loop, and a
 * variable definition.
 */
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public interface IRepeatInstructionNode : IInstructionNode
    {
        #region Properties

        IExpression LoopExpression { get; set; }

        LoopType LoopType { get; set; }

        IVariableDefinition VariableDefinition { get; set; }

        #endregion
    }
}

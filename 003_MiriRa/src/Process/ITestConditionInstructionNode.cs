/*
 * Describes one tested condition by a boolean expression, an integer index and a variable
 * definition.
 */
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    public interface ITestConditionInstructionNode : IInstructionNode
    {
        #region Properties

        IExpression BooleanExpression { get; set; }
        int Index { get; set; }
        IVariableDefinition Variable { get; set; }

        #endregion
    }
}

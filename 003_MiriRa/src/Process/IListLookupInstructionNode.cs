/*
 * List lookup whose source is an expression, with a result limit, a result type and a target
 * variable.
 */
#region

using MiriRa.Expression;
using MiriRa.TypeDefinition;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IListLookupInstructionNode : ILookupInstructionNode
    {
        IExpression MaximumResults { get; set; }

        ResultType ResultType { get; set; }

        IExpression Source { get; set; }

        IVariableDefinition Variable { get; set; }
    }
}

/*
 * Delete instruction node with two expressions: one gives the entity, the other gives the current
 * user.
 */
#region

using MiriRa.Expression;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IDeleteInstructionNode : IInstructionNode
    {
        IExpression CurrentUserExpression { get; set; }

        IExpression EntityExpression { get; set; }
    }
}

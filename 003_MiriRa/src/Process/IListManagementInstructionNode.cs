/*
 * Instruction node that changes a list. It holds an action type, the destination list expression,
 * the item expression and a named UI parameter.
 */
#region

using MiriRa.Expression;

#endregion

namespace MiriRa.Process
{
    public interface IListManagementInstructionNode : IInstructionNode
    {
        IExpression DestinationListVariable { get; set; }

        ListActionType ListActionType { get; set; }

        IExpression ListModifierItem { get; set; }

        NamedExpression UiParameter { get; set; }
    }
}

/*
 * Else-if instruction node that carries the condition expression for its branch.
 */
#region

using Renravel.Common.Attribute;
using MiriRa.Expression;
using MiriRa.VariableDefinition;

#endregion

namespace MiriRa.Process
{
    public interface IConditionalElseIfInstructionNode : IInstructionNode
    {
        IExpression Expression { get; set; }
    }
}

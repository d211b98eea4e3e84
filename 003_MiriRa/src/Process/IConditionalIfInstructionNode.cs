/*
 * If instruction node with its condition. Each else-if node is stored under a predicate on node
 * paths, and a separate predicate tells whether a path belongs to the else branch.
 */
#region

using System;
using System.Collections.Generic;
using MiriRa.Expression;

#endregion

namespace MiriRa.Process
{
    public interface IConditionalIfInstructionNode : IInstructionNode
    {
        Dictionary<Func<ProcessNodePath, Boolean>, IConditionalElseIfInstructionNode> ElseIfPathDispatch { get; set; }

        IExpression Expression { get; set; }

        Func<ProcessNodePath, Boolean> IsElseChildPredicate { get; set; }
    }
}

using System.Collections.Generic;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines the means to access a run-asynchronous event instruction node.
    /// </summary>
    public interface IRunAsynchronousEventInstructionNode : IInstructionNode
    {
        /// <summary>
        /// Runs an event asynchronously; EffectiveDate and ExecutionPriority are expressions worked
        /// out at run time.
        /// </summary>
        IExpression EffectiveDate { get; set; }
        IExpression EventSourceVariable { get; set; }
        IExpression ExecutionPriority { get; set; }
        Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }
        ProcessEntityDefinitionProperty ProcessProperty { get; set; }
    }
}

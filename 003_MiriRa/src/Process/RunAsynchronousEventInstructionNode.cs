/*
 * Holds the settings for running an event asynchronously in settable properties and hands itself
 * to a visitor, which does the work. Any exception from the visitor is logged with this node and
 * rethrown.
 */
namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.TypeDefinition;
    using System;
    using System.Collections.Generic;
    using MiriRa.Entity;
    using MiriRa.Expression;

    /// <summary>
    /// Instruction node used by a <see cref="IRunAsynchronousEventInstruction"/>.
    /// </summary>
    public class RunAsynchronousEventInstructionNode : InstructionNodeBase, IRunAsynchronousEventInstructionNode
    {
        #region Properties

        public IExpression EffectiveDate { get; set; }

        /// <summary>
        /// Keyed by variable definition, so each input variable can hold at most one assigned
        /// expression; nothing here creates the dictionary, so it stays null until set.
        /// </summary>
        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }

        public ProcessEntityDefinitionProperty ProcessProperty { get; set; }

        public IExpression EventSourceVariable { get; set; }

        public IExpression ExecutionPriority { get; set; }

        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The node is passed as the format argument, so the log names which instruction
                // failed.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // A bare throw keeps the original stack trace; writing "throw exception" would
                // reset it here.
                throw;
            }
        }

        #endregion
    }
}

#region

using System;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Process {
    /// <summary>
    ///     The repeat instruction node class.
    /// </summary>
    public class RepeatInstructionNode : InstructionNodeBase, IRepeatInstructionNode
    {
        /// <summary>
        ///     Gets or sets the loop expression.
        /// </summary>
        /// <value>
        ///     The loop expression.
        /// </value>
        public IExpression LoopExpression { get; set; }

        /// <summary>
        ///     Gets or sets type of the loop.
        /// </summary>
        /// <value>
        ///     The type of the loop.
        /// </value>
        public LoopType LoopType { get; set; }

        /// <summary>
        ///     Gets or sets the variable definition.
        /// </summary>
        /// <value>
        ///     The variable definition.
        /// </value>
        public IVariableDefinition VariableDefinition { get; set; }

        /// <summary>
        ///     Accepts.
        /// </summary>
        /// <param name="visitor"> The visitor. </param>
        public override void Accept(IInstructionNodeVisitor visitor) {
            // Passing this as RepeatInstructionNode selects the repeat-specific Visit overload.
            // LoopExpression, LoopType and VariableDefinition are read by the visitor, and this
            // node does not check any of them.
            try {
                visitor.Visit(this);
            }
            catch (Exception exception) {
                // The visitor's exception is logged with the node for context, then rethrown with
                // the bare throw so the original stack trace survives.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);
                throw;
            }
        }
    }
}

#region

using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Process {
    /// <summary>
    ///     The schedule event instruction node class.
    /// </summary>
    public class ScheduleEventInstructionNode : InstructionNodeBase, IScheduleEventInstructionNode {
        /// <summary>
        ///     Gets or sets the effective date.
        /// </summary>
        /// <value>
        ///     The effective date.
        /// </value>
        public IExpression EffectiveDate { get; set; }

        /// <summary>
        ///     Gets or sets the converted event variable definition.
        /// </summary>
        /// <value>
        ///     The converted event variable definition.
        /// </value>
        public IVariableDefinition ConvertedEventVariableDefinition { get; set; }

        /// <summary>
        ///     Gets or sets the user variable.
        /// </summary>
        /// <value>
        ///     The user variable.
        /// </value>
        public IExpression UserVariable { get; set; }

        /// <summary>
        ///     Gets or sets the input variable assignments.
        /// </summary>
        /// <value>
        ///     The input variable assignments.
        /// </value>
        public Dictionary<IVariableDefinition, IExpression> InputVariableAssignments { get; set; }

        /// <summary>
        ///     Gets or sets the process property.
        /// </summary>
        /// <value>
        ///     The process property.
        /// </value>
        public ProcessEntityDefinitionProperty ProcessProperty { get; set; }

        /// <summary>
        ///     Gets or sets the event source variable.
        /// </summary>
        /// <value>
        ///     The event source variable.
        /// </value>
        public IExpression EventSourceVariable { get; set; }

        /// <summary>
        ///     Accepts.
        /// </summary>
        /// <param name="visitor"> The visitor. </param>
        public override void Accept(IInstructionNodeVisitor visitor) {
            // Passing this as ScheduleEventInstructionNode selects the schedule-event Visit
            // overload. EffectiveDate, UserVariable and EventSourceVariable are held as
            // unevaluated expressions, and nothing here checks them or the process property for
            // null before the visitor reads them.
            try {
                visitor.Visit(this);
            }
            catch (Exception exception) {
                // The failure is logged with this node for context and then rethrown by the bare
                // throw, so callers see the original exception and stack trace. Outer callers that
                // also log will record it again.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);
                throw;
            }
        }
    }
}

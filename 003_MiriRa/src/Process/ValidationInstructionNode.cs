#region

using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.Validation;

#endregion

namespace MiriRa.Process {
    /// <summary>
    ///     The validation instruction node class.
    /// </summary>
    public class ValidationInstructionNode : InstructionNodeBase, IValidationInstructionNode
    {
        /// <summary>
        ///     Gets or sets a value indicating whether the return true if this IValidationInstructionNode is overridable.
        /// </summary>
        /// <value>
        ///     True if this IValidationInstructionNode is overridable, false if not.
        /// </value>
        public bool IsOverridable { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>
        ///     The name.
        /// </value>
        public string Name { get; set; }

        /// <summary>
        ///     Gets or sets the error message.
        /// </summary>
        /// <value>
        ///     The error message.
        /// </value>
        public IExpression ErrorMessage { get; set; }

        /// <summary>
        ///     Gets or sets the error fix.
        /// </summary>
        /// <value>
        ///     The error fix.
        /// </value>
        public IExpression ErrorFix { get; set; }

        /// <summary>
        ///     Gets or sets the type of the validation.
        /// </summary>
        /// <value>
        ///     The type of the validation.
        /// </value>
        public string ValidationType { get; set; }

        /// <summary>
        ///     Gets or sets the validation severity.
        /// </summary>
        /// <value>
        ///     The validation severity.
        /// </value>
        public string ValidationSeverity { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the suppress.
        /// </summary>
        /// <value>
        ///     True if suppress, false if not.
        /// </value>
        public bool Suppress { get; set; }

        /// <summary>
        ///     Gets or sets a value indicating whether the auto override.
        /// </summary>
        /// <value>
        ///     True if auto override, false if not.
        /// </value>
        public bool AutoOverride { get; set; }

        /// <summary>
        ///     Gets or sets the condition expressions.
        /// </summary>
        /// <value>
        ///     The condition expressions.
        /// </value>
        public IEnumerable<IExpression> ConditionExpressions { get; set; }

        /// <summary>
        ///     Accepts.
        /// </summary>
        /// <param name="visitor"> The visitor. </param>
        public override void Accept(IInstructionNodeVisitor visitor) {
            // Passing this as ValidationInstructionNode selects the validation Visit overload.
            // ValidationType and ValidationSeverity are plain strings, so this node places no
            // limit on their values. ConditionExpressions may be null or lazily evaluated, and the
            // visitor reads it with no check here. Suppress, AutoOverride and IsOverridable are
            // stored here and only take effect inside the visitor.
            try {
                visitor.Visit(this);
            }
            catch (Exception exception) {
                // The exception is logged with the node as the format argument and then rethrown
                // by the bare throw, so the original stack trace is kept for the caller.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);
                throw;
            }
        }
    }
}

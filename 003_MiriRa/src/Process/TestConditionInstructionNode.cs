#region

using System;
using Renravel.Common;
using MiriRa.Expression;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.Process {
    /// <summary>
    ///     The test condition instruction node class.
    /// </summary>
    public class TestConditionInstructionNode : InstructionNodeBase, ITestConditionInstructionNode
    {
        /// <summary>
        ///     Gets or sets the boolean expression.
        /// </summary>
        /// <value>
        ///     The boolean expression.
        /// </value>
        public IExpression BooleanExpression { get; set; }

        /// <summary>
        ///     Gets or sets the variable.
        /// </summary>
        /// <value>
        ///     The variable.
        /// </value>
        public IVariableDefinition Variable { get; set; }

        /// <summary>
        ///     Gets or sets the index.
        /// </summary>
        /// <value>
        ///     The index.
        /// </value>
        public int Index { get; set; }

        /// <summary>
        ///     Accepts.
        /// </summary>
        /// <param name="visitor"> The visitor. </param>
        public override void Accept(IInstructionNodeVisitor visitor) {
            // Passing this as TestConditionInstructionNode selects the test-condition Visit
            // overload. Index, Variable and BooleanExpression are passed through without any range
            // or null check on this node.
            try {
                visitor.Visit(this);
            }
            catch (Exception exception) {
                // The error is logged with this node as context and then rethrown unchanged, so
                // the caller decides how the failure is handled.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);
                throw;
            }
        }
    }
}

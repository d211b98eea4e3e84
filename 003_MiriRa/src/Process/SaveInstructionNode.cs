namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using System;

    /// <summary>
    /// Instruction node used by a <see cref="ISaveInstruction"/>.
    /// </summary>
    public class SaveInstructionNode : InstructionNodeBase, ISaveInstructionNode
    {

        #region Properties

        /// <summary>
        /// Gets or sets the Expression for who is saving this entity
        /// </summary>
        public IExpression CurrentUserExpression { get; set; }

        /// <summary>
        /// Gets or sets the expression that is used to determine which entity to save.
        /// </summary>
        /// <value>The current entity variable.</value>
        public IExpression EntityExpression { get; set; }
        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            // Both expressions are handed to the visitor without being evaluated. Whether either
            // may be null is up to the visitor.
            try
            {
                // Dispatches to the visitor overload for this node type.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // Logged with the node as context before the failure goes on to the caller.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // A bare rethrow keeps the original stack trace.
                throw;
            }
        }

        #endregion
    }
}

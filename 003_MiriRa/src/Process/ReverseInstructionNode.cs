namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.Entity;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Instruction node used by a <see cref="IReverseInstruction"/>.
    /// </summary>
    public class ReverseInstructionNode : InstructionNodeBase, IReverseInstructionNode
    {

        #region Properties

        /// <summary>
        /// Gets or sets the excluded entities.
        /// </summary>
        /// <value>The excluded entities.</value>
        public IEnumerable<IEntityDefinition> ExcludedEntities { get; set; }
        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            // ExcludedEntities may be a lazy sequence. It is only enumerated when the visitor
            // reads it, possibly more than once.
            try
            {
                // Dispatches to the visitor overload for this node type.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // Logged with the node as context.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // Rethrown with its stack trace kept.
                throw;
            }
        }

        #endregion
    }
}

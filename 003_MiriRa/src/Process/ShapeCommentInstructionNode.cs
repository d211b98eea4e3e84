namespace MiriRa.Process
{
    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using MiriRa.Entity;
    using MiriRa.Expression;
    using MiriRa.TypeDefinition;
    using System;

    /// <summary>
    /// Implementation of <see cref="IInstructionNode"/> for a shape comment.
    /// </summary>
    public class ShapeCommentInstructionNode : InstructionNodeBase, IShapeCommentInstructionNode
    {
        #region Properties

        /// <summary>
        /// Gets or sets the shape description. 
        /// </summary>
        /// <value>The comment.</value>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets the ID of the shape.
        /// </summary>
        /// <value>The shape's identifier.</value>
        public Identifier Id { get; set; }

        /// <summary>
        /// Gets or sets the ID of the process.
        /// </summary>
        /// <value>The process' identifier.</value>
        public Identifier ProcessId { get; set; }

        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            // A comment shape still takes part in the visitor walk, so a visitor must provide an
            // overload for it even if it does nothing.
            try
            {
                // Dispatches to the visitor overload for this node type.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // Logged with the node as context, the same as every other instruction node.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // Rethrown unchanged, so a failure on a comment shape stops the walk just like any
                // other step.
                throw;
            }
        }

        #endregion
    }
}

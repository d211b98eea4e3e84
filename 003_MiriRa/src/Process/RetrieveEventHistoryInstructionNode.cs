namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.Entity;
    using MiriRa.TypeDefinition;
    using System;
    using System.Runtime;

    /// <summary>
    /// Instruction node used by a <see cref="IRetrieveEventHistoryInstruction"/>.
    /// </summary>
    public class RetrieveEventHistoryInstructionNode : InstructionNodeBase, IRetrieveEventHistoryInstructionNode
    {

        #region Properties

        /// <summary>
        /// Gets or sets the search method used to determine if the instruction should override the Zero Lookup Found black line
        /// </summary>
        public LookupMode LookupMode { get; set; }

        /// <summary>
        /// Gets or sets the intermediate variable.
        /// </summary>
        /// <value>The intermediate variable.</value>
        public IVariableDefinition IntermediateVariable { get; set; }

        /// <summary>
        /// Gets or sets the UI event variable.
        /// </summary>
        /// <value>The UI event variable.</value>
        public IVariableDefinition UiEventVariable { get; set; }

        /// <summary>
        /// Gets or sets the Type Definition of the Linked Event that will be retrieved
        /// </summary>
        public ITypeDefinition SourceTypeDefinition { get; set; }
        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        { 
            // Any failure raised while the visitor handles this node is logged with the node
            // itself as context, so the log shows which step of the process failed.
            try 
            {
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The node is passed as the format argument, so the log text is whatever this
                // node's ToString yields.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // A bare throw keeps the original stack trace, and the caller still sees the
                // failure. Logging here does not swallow it.
                throw;
            }
        }

        #endregion
    }
}

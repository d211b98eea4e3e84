namespace MiriRa.Process
{
    using Renravel.Common;
    using MiriRa.TypeDefinition;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Instruction node used by a <see cref="IRetrieveEventParametersInstruction"/>.
    /// </summary>
    public class RetrieveEventParametersInstructionNode : InstructionNodeBase, IRetrieveEventParametersInstructionNode
    {

        #region Properties

        /// <summary>
        /// Gets or sets the converted event variable.
        /// </summary>
        /// <value>The converted event variable.</value>        
        public IVariableDefinition ConvertedEventVariableDefinition { get; set; }

        /// <summary>
        /// Gets or sets variables that will show up in this instruction node (Because they aren't dragged from the Variable tree, we need to store them here)
        /// Key = Parent Event Variable
        /// </summary>
        public IDictionary<IVariableDefinition, IVariableDefinition> VariableMappings { get; set; }

        /// <summary>
        /// Gets or sets the suffix of the intermediate variable names.
        /// </summary>
        /// <value>The intermediate variable name suffix.</value>
        public string IntermediateVariableNameSuffix { get; set; }
        #endregion

        #region InstructionNodeBase overrides

        /// <summary>
        /// Accepts the specified visitor.
        /// </summary>
        /// <param name="visitor">The visitor.</param>
        public override void Accept(IInstructionNodeVisitor visitor)
        {
            // Same pattern as every instruction node: the visitor does the real work, and this
            // wrapper only adds logging around it.
            try
            {
                // Dispatches to the overload of Visit for this node type. The visitor decides what
                // the mapped variables and the suffix mean.
                visitor.Visit(this);
            }
            catch (Exception exception)
            {
                // The failure is logged before it is rethrown. An outer node that uses the same
                // pattern will log it again, so one fault can appear more than once.
                ExceptionLogger.LogException(exception, "processing instruction node [{0}]", this);

                // The exception is rethrown unchanged, and nothing here restores any state the
                // visitor may have changed.
                throw;
            }
        }

        #endregion
    }
}

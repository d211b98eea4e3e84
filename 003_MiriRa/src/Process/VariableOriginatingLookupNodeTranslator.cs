using Renravel.Common;
using MiriRa.Translation;

namespace MiriRa.Process
{
    /// <summary>
    /// Represents a base class for an <see cref="IProcessNodeTranslator"/> of
    /// types that originate variables from a lookup node process operation.
    /// </summary>
    public abstract class VariableOriginatingLookupNodeTranslator<TLookupNode, TInstructionNode> : LookupNodeTranslator<TLookupNode, TInstructionNode>
        where TLookupNode : VariableOriginatingLookupNode
        where TInstructionNode : VariableOriginatingLookupInstructionNode
    {
       

        /// <summary>
        /// Instantiates a new instance of the <see cref="VariableOriginatingLookupNodeTranslator{TLookupNode, TInstructionNode}"/>
        /// class using the given <see cref="InstructionNodeFactory"/>.
        /// </summary>
        /// <param name="instructionNodeFactory">The <see cref="InstructionNodeFactory"/>.</param>
        protected VariableOriginatingLookupNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }
        
        /// <summary>
        /// Creates an instance of the <see cref="TInstructionNode"/> for the given instruction node set
        /// from the provided <see cref="TLookupNode"/> type and <see cref="TranslationContext"/>.
        /// </summary>
        /// <param name="lookupNode">The <see cref="TLookupNode"/>.</param>
        /// <param name="context">The <see cref="TranslationContext"/> being performed.</param>
        /// <param name="processNodePath">The process node path.</param>
        /// <returns>The <see cref="IInstructionNode"/>.</returns>
        protected override TInstructionNode CreateInstructionNode(TLookupNode lookupNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            // Create the instance of base translated instruction node
            var instructionNode = InstructionNodeFactory.CreateNode<TInstructionNode>(lookupNode, processNodePath, context.ScopeRegistry);

            // Locate the variable for the target assignment variable
            instructionNode.Variable = context.VariableContext.FindVariable(lookupNode.TargetVariable);

            // Copy values from the node definition to the instruction
            instructionNode.ResultType = lookupNode.ResultType;
            // MaximumResults is copied as an expression, not as a number. It may be null when no
            // limit was set.
            instructionNode.MaximumResults = lookupNode.MaximumResults;
            
            // Create the required instruction nodes to handle
            // variable assignment based upon the existing
            // value of the variable and any required traditional
            // diangostics for variable assignment
            TryCreateAssignmentDiagnosticInstructions(context, instructionNode, instructionNode.Variable);

            // Return the processed instruction
            return instructionNode;
        }
    }
}

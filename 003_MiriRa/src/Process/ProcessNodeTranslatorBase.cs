using System;
using MiriRa.Translation;
using Renravel.Common;

namespace MiriRa.Process
{
    /// <summary>
    /// Base class for translator implementations
    /// </summary>
    public abstract class ProcessNodeTranslatorBase : ITranslator
    {
        /// <summary>
        /// Translates the specified <see cref="IProcessNode">source node</see> into a node capable of being executed by a <see cref="Engine.IProcessor" />
        /// using the captured data included in the provided <see cref="TranslationContext">context</see>.
        /// </summary>
        /// <param name="sourceNode"> The source node. </param>
        /// <param name="context">    The context. </param>
        /// <param name="processNodePath">The path from the start node to the source node</param>
        /// <returns> The instruction node. </returns>
        public abstract IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath);

        /// <summary>
        /// Gets or sets the instruction node factory.
        /// </summary>
        /// <value> The instruction node factory. </value>
        protected IInstructionNodeFactory InstructionNodeFactory { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProcessNodeTranslatorBase" /> class.
        /// </summary>
        /// <param name="instructionNodeFactory"> The instruction node factory. </param>
        protected ProcessNodeTranslatorBase(IInstructionNodeFactory instructionNodeFactory)
        {
            InstructionNodeFactory = instructionNodeFactory;
        }

        /// <summary>
        /// Try create assignment diagnostic instructions.
        /// </summary>
        
        protected void TryCreateAssignmentDiagnosticInstructions(TranslationContext context, IInstructionNode currentInstructionNode, TypeDefinition.IVariableDefinition variableDefinition)
        {
            // Nothing is appended unless a debug instruction was produced, so non-debug builds
            // leave the instruction chain unchanged.
            var diagnosticInstruction = CreateAssignmentDiagnosticInstruction(context, variableDefinition);
            if (diagnosticInstruction != null)
            {
                // The instruction is inserted immediately after the assigning node, so the
                // debugger sees the value right after it is set.
                currentInstructionNode.AppendImmediateNextInstruction(diagnosticInstruction);
            }
        }

        /// <summary>
        /// Tries to create a diagnostic instruction for the given assignment.
        /// </summary>
        /// <param name="context">The translation context</param>
        /// <param name="variableDefinition">The variable being assigned to</param>
        /// <returns>An <see cref="IInstructionNode">instruction node</see></returns>
        protected IInstructionNode CreateAssignmentDiagnosticInstruction(TranslationContext context, TypeDefinition.IVariableDefinition variableDefinition)
        {
            // An instruction is produced only when debug generation is on and the variable is
            // Local, Input, Output or InputOutput. Any other variable kind, or a null definition,
            // gives null.
            if (context.GenerationFlags.HasFlag(ModelGenerationFlag.DebugProcess)
                && variableDefinition != null
                && variableDefinition.VariableType.HasAnyFlag(VariableDefinition.VariableType.Local, VariableDefinition.VariableType.Input, VariableDefinition.VariableType.Output, VariableDefinition.VariableType.InputOutput))
            {
                return new DebugSetVariableValueInstructionNode
                {
                    VariableDefinition = variableDefinition
                };
            }
            return null;
        }
    }
}

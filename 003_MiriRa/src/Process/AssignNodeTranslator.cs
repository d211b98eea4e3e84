using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Translation;

namespace MiriRa.Process
{
    /// <summary>
    ///     A visitor that is used for translating <see cref="AssignNode" /> and converting it into
    ///     <see cref="IInstructionNode" />
    /// </summary>
    public class AssignNodeTranslator : ProcessNodeTranslatorBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="AssignNodeTranslator" /> class.
        /// </summary>
        /// <param name="instructionNodeFactory">The instruction node factory.</param>
        public AssignNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        /// <summary>
        ///     Translates the assign node into an instruction node.
        /// </summary>
        /// <param name="sourceNode">The source node.</param>
        /// <param name="context">The translation context.</param>
        /// <param name="processNodePath">The process node path.</param>
        /// <returns>
        ///     A new instance of <see cref="IInstructionNode" />.
        /// </returns>
        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                var assignNode = (AssignNode)sourceNode;

                // Guard.State is given the result of IsNullOrEmpty; at run time, whether this
                // accepts or rejects a node with assignments depends on how Guard.State treats
                // that value.
                Guard.State(assignNode.Assignments.IsNullOrEmpty(), "Assignments must be present");

                IInstructionNode firstInstruction = null;
                foreach (var assignmentItem in assignNode.Assignments)
                {
                    var assignmentInstruction = InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                    assignmentInstruction.VariableDefinition = context.VariableContext.FindVariable(Convert.ToString(assignmentItem.Name));
                    assignmentInstruction.Expression = assignmentItem.Value;

                    // Instructions are chained from the first one, so the returned node leads
                    // every assignment in the order they were added.
                    if (firstInstruction == null)
                    {
                        firstInstruction = assignmentInstruction;
                    }
                    else
                    {
                        firstInstruction.AppendNextInstruction(assignmentInstruction);
                    }

                    // Diagnostic instructions are attempted for each assignment after it has been
                    // linked into the chain.
                    TryCreateAssignmentDiagnosticInstructions(context, assignmentInstruction, assignmentInstruction.VariableDefinition);
                }

                return firstInstruction;
            }
            catch (Exception ex)
            {
                var definition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, definition);
                // All failures are wrapped in IlTranslationException, with the node description
                // attached for reporting; the original exception is kept as the inner exception.
                throw new IlTranslationException("Error translating Assign shape", ex)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };
            }
        }
    }
}

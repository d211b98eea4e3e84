/*
 * Turns a run-web-service process node into a chain of instruction nodes. The head instruction
 * carries the service process definition, the resolved result variable, the input assignments and
 * the two flags. After it come an assignment that puts the service process name into the result
 * variable, then one assignment per mapped output, each reading "<target>.Outputs.<output id>".
 * Every assignment also gets an attempt at diagnostic instructions. Any failure is logged and
 * rethrown as an IlTranslationException carrying the node's description.
 */
namespace MiriRa.Process
{
    using System.Linq;
    using Renravel.Common;
    using Renravel.Common.Utility;
    using Expression;
    using System;
    using MiriRa.Translation;

    /// <summary>A run web service node translator.</summary>
    /// <seealso cref="T:MiriRa.Process.ProcessNodeTranslatorBase" />
    public class RunWebServiceNodeTranslator : ProcessNodeTranslatorBase
    {
        /// <summary>Initializes a new instance of the <see cref="RunWebServiceNodeTranslator"/> class.</summary>
        /// <param name="instructionNodeFactory">The graphical node factory.</param>
        public RunWebServiceNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        /// <summary>Translates the given source node.</summary>
        /// <param name="sourceNode">    Source node of the translation.</param>
        /// <param name="context">       The context.</param>
        /// <param name="processNodePath">Full pathname of the process node file.</param>
        /// <returns>An IInstructionNode.</returns>
        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                // A node of any other type fails this cast, and the catch below wraps that
                // exception.
                var typedNode = (RunWebServiceNode)sourceNode;

                Guard.Null(typedNode.TargetVariable, "The run web service variable ID cannot be null.");

                Guard.State(typedNode.ServiceProcessDefinition == null, "The service process must be defined.");

                var result = this.InstructionNodeFactory.CreateNode<IRunWebServiceInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                result.ServiceProcessDefinition = typedNode.ServiceProcessDefinition;
                // The result variable is looked up in the translation context from the node's
                // TargetVariable.
                result.ResultVariable = context.VariableContext.FindVariable(typedNode.TargetVariable);
                // The node's dictionary instance itself is handed over, so later changes to it are
                // seen by both.
                result.InputVariableAssignments = typedNode.InputVariableAssignments;
                result.RunAsEvent = typedNode.RunAsEvent;
                result.SuppressValidations = typedNode.SuppressValidations;

                var resultAssigment = this.InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                resultAssigment.VariableDefinition = result.ResultVariable;
                resultAssigment.VerbatimValue = result.ServiceProcessDefinition.Name;

                // Appended before the output assignments, so the name assignment follows the run
                // instruction and precedes them.
                result.AppendNextInstruction(resultAssigment);
                this.TryCreateAssignmentDiagnosticInstructions(context, resultAssigment, resultAssigment.VariableDefinition);

                // A null or empty output map leaves only the run and name-assignment instructions.
                if (!typedNode.OutputVariableAssignments.IsNullOrEmpty())
                {
                    var assignments = typedNode.OutputVariableAssignments
                        .Where(assignment => assignment.Value != null);
                    foreach (var assignment in assignments)
                    {
                        var paramName = assignment.Key.VariableId;
                        // Each key is the service's output variable and each value names the local
                        // target; for target variable "svc" and output id "total", the parsed
                        // source is "svc.Outputs.total".
                        var paramSourceExtractor = typedNode.TargetVariable?.ToString() + ".Outputs." + paramName;
                        var expression = context.ParseExpression(paramSourceExtractor);

                        var outputAssignment = this.InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                        // The target expression's text is used as the name to look up the
                        // destination variable.
                        var targetVariableSpecifier = Convert.ToString(assignment.Value);
                        outputAssignment.VariableDefinition = context.VariableContext.FindVariable(targetVariableSpecifier);
                        outputAssignment.Expression = expression;
                        result.AppendNextInstruction(outputAssignment);
                        this.TryCreateAssignmentDiagnosticInstructions(context, outputAssignment, outputAssignment.VariableDefinition);
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);

                // The description is read inside ExceptionLogger.Try, keeping the wrap separate
                // from any failure while reading it.
                throw new IlTranslationException("Error translating Run Web Service shape", ex)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };
            }
        }
    }
}

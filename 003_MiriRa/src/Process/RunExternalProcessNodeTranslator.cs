/*
 * Translates a run-external-process diagram node into a chain of instruction nodes. The head
 * instruction runs the external process with the node's definition, input assignments and result
 * variable. Appended after it are an assignment that writes the process name into the result
 * variable, then one assignment per mapped output that reads that output back from the result
 * variable. Any failure is logged with the owning process and rethrown as an
 * IlTranslationException carrying the node's description.
 */
using System;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.Expression;
using MiriRa.Translation;
using MiriRa.TypeDefinition;

namespace MiriRa.Process
{
	public class RunExternalProcessNodeTranslator : ProcessNodeTranslatorBase
	{
		public RunExternalProcessNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory)
		{ }

		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			try
			{
				// The cast assumes this translator is only given RunExternalProcessNode instances;
				// any other node type throws and goes through the catch below.
				var node = (RunExternalProcessNode)sourceNode;
				Guard.Null(node.TargetVariable, "The run external process variable ID cannot be null.");
				Guard.State(node.ExternalProcessDefinition == null, "The external process must be defined.");

				// This instruction is both the run step and the head of the returned chain, and
				// the later instructions are attached to it.
				var nextInstruction = InstructionNodeFactory.CreateNode<IRunExternalProcessInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);

				#region Create run instruction

				nextInstruction.ExternalProcessDefinition = node.ExternalProcessDefinition;
				nextInstruction.ResultVariable = context.VariableContext.FindVariable(node.TargetVariable);
				nextInstruction.InputVariableAssignments = node.InputVariableAssignments;

				#endregion

				#region Create instruction to assign result to run external process var

				var runProcessAssignInstruction = InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
				runProcessAssignInstruction.VariableDefinition = nextInstruction.ResultVariable;
				// The result variable is first given the external process name as a literal value,
				// and the output expressions below then address members of that same variable.
				runProcessAssignInstruction.VerbatimValue = nextInstruction.ExternalProcessDefinition.Name;
				// Appending in this order makes the process-name assignment precede every output
				// assignment in the chain.
				nextInstruction.AppendNextInstruction(runProcessAssignInstruction);
				TryCreateAssignmentDiagnosticInstructions(context, runProcessAssignInstruction, runProcessAssignInstruction.VariableDefinition);

				#endregion

				#region Create instructions to assign output varibles

				if (!node.OutputVariableAssignments.IsNullOrEmpty())
				{
					// Mappings with a null value have no destination variable, so they are skipped
					// rather than translated.
					foreach (var outputVariableAssignment in node.OutputVariableAssignments.Where(assignment => assignment.Value != null))
					{
						var outputValueParameter = outputVariableAssignment.Key.VariableId;
						// For example, a target variable "runVar" and an output key with
						// VariableId "Total" give the expression "runVar.Outputs.Total".
						string valueExpression = node.TargetVariable?.ToString() + ".Outputs." + outputValueParameter;
						var assignInstruction = context.ParseExpression(valueExpression);

						//Create an instruction for each output variable assignment
						var assignmentInstruction = InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
						// The dictionary key names the external output, while its value, converted
						// to a string, names the local variable that receives it.
						assignmentInstruction.VariableDefinition = context.VariableContext.FindVariable(Convert.ToString(outputVariableAssignment.Value));
						assignmentInstruction.Expression = assignInstruction;
						nextInstruction.AppendNextInstruction(assignmentInstruction);
						TryCreateAssignmentDiagnosticInstructions(context, assignmentInstruction, assignmentInstruction.VariableDefinition);
					}
				}

				#endregion

				// Callers receive only the head instruction and reach the assignments through the
				// chain appended to it.
				return nextInstruction;
			}
			catch (Exception exception)
			{
				// Reading the process definition is wrapped so that a second failure here cannot
				// hide the original exception.
				var process = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(exception, "translating node [{0}] on process [{1}]", sourceNode, process);

				throw new IlTranslationException("Error translating Run External Process shape", exception)
				{
					TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
				};
			}
		}
	}
}

/*
 * Turns a Create From node into a single variable-assignment instruction. The target variable is
 * resolved by name through the translation context, and the node's source expression becomes the
 * assignment's expression. Before the instruction is returned,
 * TryCreateAssignmentDiagnosticInstructions is given the context, the instruction and the resolved
 * variable. Any failure is logged and surfaced to callers as an IlTranslationException.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Translation;

namespace MiriRa.Process
{
	public class CreateFromNodeTranslator : ProcessNodeTranslatorBase
	{
		public CreateFromNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory) { }

		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			try
			{
				// A node of another type fails this cast, and the catch block below wraps the
				// failure.
				CreateFromNode createNode = (CreateFromNode)sourceNode;
				Guard.Null(createNode.TargetVariable, "sourceNode.TargetVariable");

				IVariableAssignmentInstructionNode instruction = InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
				instruction.VariableDefinition = context.VariableContext.FindVariable(createNode.TargetVariable);
				// CreateAsType is not used here. The instruction carries only the resolved
				// variable and the source expression.
				instruction.Expression = createNode.FromExpression;

				TryCreateAssignmentDiagnosticInstructions(context, instruction, instruction.VariableDefinition);

				return instruction;
			}
			catch (Exception exception)
			{
				IProcessDefinition processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(exception, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
				// The original exception becomes the inner exception. TranslationErrorDescription
				// is taken from the node's Description.
				IlTranslationException translationException = new IlTranslationException("Error translating Create From shape", exception)
				{
					TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
				};
				throw translationException;
			}
		}
	}
}

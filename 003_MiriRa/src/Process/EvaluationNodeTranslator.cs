/*
 * Translates an evaluation node into a variable assignment instruction. The target variable is
 * looked up in the translation context's variable context and paired with the node's parsed
 * expression, and assignment diagnostics are added through the base class. Any failure is logged
 * with the process definition and rethrown as an IlTranslationException that carries the node's
 * description.
 */
using System;

using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.Translation;


namespace MiriRa.Process
{
	public class EvaluationNodeTranslator
		: ProcessNodeTranslatorBase
	{
		public EvaluationNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory)
		{

		}


		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			try
			{
				var evaluationNode = (EvaluationNode) sourceNode;

				// A missing target variable is caught here. It ends in the IlTranslationException
				// below instead of producing an assignment with no variable.
				Guard.Null(evaluationNode.TargetVariable, "sourceNode.TargetVariable");

				var instructionNode = InstructionNodeFactory.CreateNode<IVariableAssignmentInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
				instructionNode.VariableDefinition = context.VariableContext.FindVariable(evaluationNode.TargetVariable);
				instructionNode.Expression = evaluationNode.EvaluationExpression;

				// This call comes after VariableDefinition and Expression are set, because it
				// receives the finished instruction node together with its variable definition.
				TryCreateAssignmentDiagnosticInstructions(context, instructionNode, instructionNode.VariableDefinition);

				return instructionNode;
			}
			catch (Exception ex)
			{
				var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);

				var translationErrorAssignment = ExceptionLogger.Try(() => sourceNode.Description);
				// The original exception becomes the inner exception. The node's description,
				// fetched through ExceptionLogger.Try, is attached as TranslationErrorDescription.
				throw new IlTranslationException("Error translating Evaluation shape", ex) { TranslationErrorDescription = translationErrorAssignment };
			}
		}
	}
}

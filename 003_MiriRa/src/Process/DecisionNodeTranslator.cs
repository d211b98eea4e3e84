/*
 * Translates a decision node into a conditional-if instruction node. The node's boolean expression
 * is converted using the context's variable definitions and operating context, and a predicate is
 * attached that tells which child path is the else branch. Failures are logged and rethrown
 * wrapped in an IlTranslationException with the node description.
 */
namespace MiriRa.Process
{
	using System;
	using System.Diagnostics;
	using Renravel.Common;
	using Renravel.Common.Identifiers;
	using Renravel.Common.Utility;
	using MiriRa.Translation;
	using Mindscape.WpfDiagramming.Foundation;

	public class DecisionNodeTranslator : ProcessNodeTranslatorBase
	{
		public DecisionNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory)
		{
			
		}
	
		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context,
			ProcessNodePath processNodePath)
		{
			try
			{
				var processNode = (DecisionNode) sourceNode;
				Guard.Null(processNode.BooleanExpression,
					"Boolean expression of a decision cannot be null");
				var conditionalIfInstruction = this.InstructionNodeFactory.CreateNode<IConditionalIfInstructionNode>(sourceNode, processNodePath,
					context.ScopeRegistry);

				// The predicate captures the source node and runs later against each child path.
				conditionalIfInstruction.IsElseChildPredicate = path => IsElsePath(path, sourceNode);

				conditionalIfInstruction.Expression = processNode.BooleanExpression.ToExpression(
							context.VariableContext.VariableDefinitions,
							context.OperatingContext);

				return conditionalIfInstruction;
			}
			catch (Exception ex)
			{
				var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);

				throw new IlTranslationException("Error translating Decision shape", ex)
				{
					TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
				};
			}
		}

		private static bool IsElsePath(ProcessNodePath path, IProcessNode sourceNode)
		{
			var possibleConnection = path.RetrieveNodeConnection(sourceNode);

			// A path with no connection from this node, or with one that is not a
			// BooleanDecisionProcessNodeConnection, is not the else branch; only the ElseBranch
			// branch type returns true.
			if (possibleConnection != null)
			{
				return possibleConnection is BooleanDecisionProcessNodeConnection connection &&
				       connection.BranchType == BooleanDecisionBranchType.ElseBranch;
			}

			return false;
		}
	}

}

/*
 * Translates a list management node into a list management instruction created by the factory for
 * the node's path and scope. The node's action type, modifier item and destination list are copied
 * onto that instruction. Failures are logged with the process definition and rethrown as an
 * IlTranslationException that carries the node's description.
 */
using System;

using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.Translation;


namespace MiriRa.Process
{
	public class ListManagementNodeTranslator
		: ProcessNodeTranslatorBase
	{
		public ListManagementNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory)
		{

		}


		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			try
			{
				var listManagementNode = (ListManagementNode) sourceNode;

				// Guard.Null is applied only to the destination list; ListModifierItem is copied
				// without a check. The message speaks of the "source list", the same name the XML
				// serializer uses for this value.
				Guard.Null(listManagementNode.DestinationListVariable, "The source list cannot be null.");

				var instructionNode = InstructionNodeFactory.CreateNode<IListManagementInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
				instructionNode.ListActionType = listManagementNode.ListActionType;
				instructionNode.ListModifierItem = listManagementNode.ListModifierItem;
				instructionNode.DestinationListVariable = listManagementNode.DestinationListVariable;

				return instructionNode;
			}
			catch (Exception ex)
			{
				var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);

				var translationErrorAssignment = ExceptionLogger.Try(() => sourceNode.Description);
				// The original exception becomes the inner exception. The node's description,
				// fetched through ExceptionLogger.Try, is attached as TranslationErrorDescription.
				throw new IlTranslationException("Error translating List Mgt. shape", ex) { TranslationErrorDescription = translationErrorAssignment };
			}
		}
	}
}

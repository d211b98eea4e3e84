/*
 * Translates a Delete node into a chain of delete instructions, one for each entity expression, in
 * list order. The first instruction becomes the start of the chain, and each later one is appended
 * to it. Every instruction also gets an expression for the node's current-user variable. Failures
 * are logged and wrapped in an IlTranslationException.
 */
using System;

using Renravel.Common;
using MiriRa.Translation;

namespace MiriRa.Process
{
	public class DeleteNodeTranslator: ProcessNodeTranslatorBase
	{
		public DeleteNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory) { }

		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			try
			{
				IInstructionNode startNode = null;
				ProcessNodeTranslationHelper<DeleteNode> helper = new ProcessNodeTranslationHelper<DeleteNode>((DeleteNode)sourceNode, context, processNodePath);

				foreach (var entity in ((DeleteNode)sourceNode).EntityExpressions)
				{
					IDeleteInstructionNode newNode = helper.CreateInstruction<IDeleteInstructionNode>();
					newNode.EntityExpression = entity;
					// The current-user expression is rebuilt for every instruction rather than
					// shared between them.
					newNode.CurrentUserExpression = helper.CreateExpressionForVariable(((DeleteNode)sourceNode).CurrentUserVariable);

					// For example, with entities A, B and C, A is returned and B then C are
					// appended after it.
					if (startNode == null) { startNode = newNode; }
					else { startNode.AppendNextInstruction(newNode); }
				}

				// A node with no entities yields null instead of an instruction.
				return startNode;
			}

			catch (Exception exception)
			{
				IProcessDefinition processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(exception, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
				IlTranslationException ilTranslationException = new IlTranslationException("Error translating Delete shape", exception)
				{
					TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
				};
				throw ilTranslationException;
			}
		}
	}
}

/*
 * Turns an end node of a process diagram into an end instruction node through the instruction node
 * factory, passing the current scope registry. Any failure is logged and raised again as an
 * IlTranslationException that carries the node's description.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Translation;

namespace MiriRa.Process
{
	public class EndNodeTranslator : ProcessNodeTranslatorBase
	{
		public EndNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
			: base(instructionNodeFactory) { }

		public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
		{
			try
			{
				return InstructionNodeFactory.CreateNode<IEndInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
			}
			catch (Exception e)
			{
				var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
				ExceptionLogger.LogException(e, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
				throw new IlTranslationException("Error translating End Shape", e) { TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description) };
			}
		}
	}
}

/*
 * Translates a reverse shape into a reverse instruction that receives the shape's excluded
 * entities. Any failure is logged with the node and its process definition and rethrown as an
 * IlTranslationException carrying the node description.
 */
using System;
using Renravel.Common;
using MiriRa.Translation;

namespace MiriRa.Process
{
    public class ReverseNodeTranslator : ProcessNodeTranslatorBase
    {
        public ReverseNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                // The cast throws InvalidCastException for any other node type, and the catch then
                // wraps that exception.
                var reverseNode = (ReverseNode)sourceNode;

                var reverseNodeInstruction = InstructionNodeFactory.CreateNode<IReverseInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
                // The instruction is given the node's ExcludedEntities enumerable, which is backed
                // by the node's own list.
                reverseNodeInstruction.ExcludedEntities = reverseNode.ExcludedEntities;

                return reverseNodeInstruction;
            }
            catch (Exception exception)
            {
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                exception.LogException("translating node [{0}] on process [{1}]", sourceNode, processDefinition);

                var translationException = new IlTranslationException("Error translating node", exception)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };

                throw translationException;
            }
        }
    }
}

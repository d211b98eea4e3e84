/*
 * Turns a Raise Errors process node into an IRaiseErrorsInstructionNode taken from the instruction
 * factory, passing the node, its path and the context's scope registry. Any failure is logged
 * together with the node's process definition and then wrapped in an IlTranslationException.
 */
using System;
using Renravel.Common;

namespace MiriRa.Process
{
    public class RaiseErrorsNodeTranslator : ProcessNodeTranslatorBase
    {
        public RaiseErrorsNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode, MiriRa.Translation.TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                return InstructionNodeFactory.CreateNode<IRaiseErrorsInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);
            }
            catch (Exception ex)
            {
                // The process definition is read through ExceptionLogger.Try because it is only
                // needed for the log message.
                IProcessDefinition procDef = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);

                ExceptionLogger.LogException(ex, "translating node [{0}] on process [{1}]", sourceNode, procDef);
                // The wrapped exception keeps the original as its inner exception and carries the
                // node's Description as the error description.
                throw new IlTranslationException("Error translating Raise Errors shape", ex)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };
            }
        }
    }
}

/*
 * Turns a start node into a start instruction node during translation, delegating creation to the
 * instruction node factory with the node, its path in the process and the translation context's
 * scope registry. Failures are logged together with the owning process definition, then wrapped in
 * an IlTranslationException that keeps the original as its inner exception and carries the node's
 * description.
 */
using System;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.Translation;

namespace MiriRa.Process
{
    public class StartNodeTranslator : ProcessNodeTranslatorBase
    {
        public StartNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory)
        {
        }

        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                return
                    InstructionNodeFactory
                        .CreateNode<IStartInstructionNode>
                                    (
                                        sourceNode,
                                        processNodePath,
                                        context.ScopeRegistry
                                    );
            }
            catch (Exception exception)
            {
                // The process definition and the description are both read through
                // ExceptionLogger.Try, because the failing node or its context may itself be what
                // threw.
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ExceptionLogger.LogException(exception, "translating node [{0}] on process [{1}]", sourceNode, processDefinition);
                throw new IlTranslationException("error translating node", exception)
                {
                    TranslationErrorDescription = ExceptionLogger.Try(() => sourceNode.Description)
                };
            }
        }
    }
}

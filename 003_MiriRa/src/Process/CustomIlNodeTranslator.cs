/*
 * Turns a custom IL diagram node into a custom IL instruction node by copying its IL text and the
 * model definitions behind its references. Any failure is logged with the node and its process
 * definition, then rethrown as an IlTranslationException carrying the node's description. This
 * includes the cast failing for a node of another type.
 */
using System;
using System.Linq;

using Renravel.Common;
using MiriRa.Translation;

namespace MiriRa.Process
{
    public class CustomIlNodeTranslator : ProcessNodeTranslatorBase
    {
        public CustomIlNodeTranslator(IInstructionNodeFactory instructionNodeFactory)
            : base(instructionNodeFactory) { }

        /// <exception cref="IlTranslationException">Translation of the process node fails</exception>
        public override IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath)
        {
            try
            {
                var node = (CustomIlNode)sourceNode;

                var instructionNode = InstructionNodeFactory.CreateNode<ICustomIlInstructionNode>(sourceNode, processNodePath, context.ScopeRegistry);

                instructionNode.IlText = node.IlText;
                // Select is deferred, so the projection runs when ReferencedModels is enumerated
                // and reads the node's collection as it is at that time. A null collection throws
                // here and is wrapped by the catch below.
                instructionNode.ReferencedModels = node.ReferencedModelDefinitions.Select(definition => definition.ModelDefinition);

                return instructionNode;
            }
            catch (Exception ex)
            {
                var processDefinition = ExceptionLogger.Try(() => sourceNode.DiagramContext.ProcessDefinition);
                ex.LogException("translating node [{0}] on process [{1}]", sourceNode, processDefinition);
                var description = ExceptionLogger.Try(() => sourceNode.Description);
                throw new IlTranslationException("Error translating Custom IL shape", ex){TranslationErrorDescription = description};
            }
        }
    }
}

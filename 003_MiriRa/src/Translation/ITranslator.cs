/*
 * Declares translating one process node, with a context and its node path, into an instruction
 * node.
 */
using Renravel.Common.Attribute;
using MiriRa.Process;

namespace MiriRa.Translation
{
    [UsedImplicitly]
    public interface ITranslator
    {
        IInstructionNode Translate(IProcessNode sourceNode, TranslationContext context, ProcessNodePath processNodePath);
    }
}

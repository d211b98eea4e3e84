using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.Translation;

namespace MiriRa.Process
{
    /// <summary>
    ///     Defines a process node translator that is capable of translating a process node into a <see cref="IInstructionNode" />.
    /// </summary>
    public interface IProcessNodeTranslator<in TNode>
        : ITranslator
        where TNode : IProcessNode
    {
        #region Methods

        /// <summary>
        /// Translates one node into an instruction node; the context carries shared state across
        /// nodes.
        /// </summary>
        IInstructionNode Translate(TNode sourceNode, TranslationContext context);
        #endregion
    }
}

/*
 * Returns the translator for a given process node, typed only as ITranslator.
 */
using MiriRa.Translation;

namespace MiriRa.Process
{
    public interface IProcessNodeTranslatorFactory
    {
        #region Methods

        ITranslator CreateTranslator(IProcessNode processNode);

        #endregion
    }
}

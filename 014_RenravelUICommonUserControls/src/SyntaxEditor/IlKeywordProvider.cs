/*
 * Chooses a keyword source by model type, the process service for process models and the general
 * service otherwise, then copies its keywords into an array once at construction, so every later
 * read of Keywords returns that snapshot.
 */
using Renravel.Common;
using MiriRa.Process;
using MiriRa.Translation;
using System.Linq;

namespace Renravel.UI.Common.UserControls.SyntaxEditor
{
    public class IlKeywordProvider
    {
        private readonly MiriRa.Translation.IIlKeywordProviderService keywordProviderService;

        private string[] keywords;

        #region Constructors

        public IlKeywordProvider(Renravel.Common.ModelType modelType)
        {
            if (modelType == ModelType.Process)
            {
                keywordProviderService = new ProcessIlKeywordProviderService();
            }
            else
            {
                keywordProviderService = new IlKeywordProviderService();
            }
            // Must follow the service choice because LoadKeywords reads that field; without this
            // call Keywords would stay null.
            this.LoadKeywords();
        }

        #endregion
        #region Methods

        private void LoadKeywords()
        {
            keywords = keywordProviderService.Keywords.ToArray();
        }

        #endregion

        #region Properties

        public string[] Keywords
        {
            get { return keywords; }
        }


        #endregion
    }
}

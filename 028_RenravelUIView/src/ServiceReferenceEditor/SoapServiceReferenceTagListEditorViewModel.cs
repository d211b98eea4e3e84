/*
 * Binds the service reference tag list editor to SOAP definitions and implements the interface the
 * SOAP editor navigates to for its TagList tab.
 */
using Renravel.UI.View.EntityEditor;
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class SoapServiceReferenceTagListEditorViewModel : ServiceReferenceTagListEditorViewModel<ISoapServiceReferenceDefinition>, ISoapServiceReferenceTagListEditorViewModel
    {
        #region Constructor ------------------------------------------------
        public SoapServiceReferenceTagListEditorViewModel( ITagListEditorView view ) : base( view )
        {
        }
        #endregion
    }
}

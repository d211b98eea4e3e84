/*
 * Narrows the generic tag list editor view model to service reference definitions and adds no
 * behavior beyond passing the view to its base.
 */
using Renravel.UI.View.EntityEditor;
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public class ServiceReferenceTagListEditorViewModel<TModelDefinition> : TagListEditorViewModel<TModelDefinition>, IServiceReferenceTagListEditorViewModel<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
    {
        #region Constructor ------------------------------------------------
        public ServiceReferenceTagListEditorViewModel( ITagListEditorView view ) : base( view )
        {
        }
        #endregion
    }
}

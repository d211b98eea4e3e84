  /*
   * Ties the generic tag list editor to view element definitions and exposes it through its
   * interface without adding any behaviour.
   */
  using MiriRa.View;
using Renravel.UI.Common.UserControls;
using Renravel.UI.Common.UserControls.ViewElementEditorComponent;
using Renravel.UI.View.EntityEditor;

namespace Renravel.UI.View.ViewElementEditor
{
    public class ViewElementTagListEditorViewModel : TagListEditorViewModel<IViewElementDefinition>, IViewElementTagListEditorViewModel
    {
        public ViewElementTagListEditorViewModel(ITagListEditorView view)
            : base(view)
        {
        }
    }
}

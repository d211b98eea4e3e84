/*
 * Supplies a view model base for view-element editor components: it passes the view to the
 * model-editor base and turns off tab display.
 */
using Renravel.Infrastructure.UserInterface;
using MiriRa.View;

namespace Renravel.UI.Common.UserControls.ViewElementEditorComponent
{
    public abstract class ViewElementEditorComponentViewModel : ModelEditorComponentViewModel<IViewElementDefinition>, IViewElementEditorComponentViewModel
    {
        protected ViewElementEditorComponentViewModel(Infrastructure.Composition.IView view) : base(view)
        {
            DisplayAsTab = false;
        }
    }
}

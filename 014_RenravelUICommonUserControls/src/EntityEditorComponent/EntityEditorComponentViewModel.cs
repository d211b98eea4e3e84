/*
 * Base for entity editor view models over entity definitions; each instance starts with
 * DisplayAsTab false, so the editor is not presented as a tab.
 */
namespace Renravel.UI.Common.UserControls.EntityEditorComponent
{
    using Renravel.Infrastructure.Composition;
    using MiriRa.Entity;

    public abstract class EntityEditorComponentViewModel : ModelEditorComponentViewModel<IEntityDefinition>, IEntityEditorComponentViewModel
    {
        protected EntityEditorComponentViewModel(IView view) : base(view)
        {
            this.DisplayAsTab = false;
        }
    }
}

/*
 * Binds the generic tag list editor to entity definitions; all behavior comes from
 * TagListEditorViewModel, and the constructor only passes the view on.
 */
using MiriRa.Entity;
using MiriRa.Project;
using MiriRa.Taxonomy;
using Renravel.UI.Common.UserControls.EntityEditorComponent;
using Prism.Regions;

namespace Renravel.UI.View.EntityEditor
{
    public class EntityTagListEditorViewModel
        : TagListEditorViewModel<IEntityDefinition>, IEntityTagListEditorViewModel
    {
        public EntityTagListEditorViewModel(ITagListEditorView view)
            : base(view)
        {
        }
    }
}

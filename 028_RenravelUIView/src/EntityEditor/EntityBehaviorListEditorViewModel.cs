/*
 * Binds the generic behavior list editor to entity definitions, adding nothing beyond passing the
 * view to the base constructor.
 */
using MiriRa.Entity;
using Renravel.UI.Common.UserControls.EntityEditorComponent;

namespace Renravel.UI.View.EntityEditor
{
    public class EntityBehaviorListEditorViewModel
        : BehaviorListEditorViewModel<IEntityDefinition>, IEntityBehaviorListEditorViewModel
    {
        public EntityBehaviorListEditorViewModel(IBehaviorListEditorView view)
            : base(view)
        {
        }
    }
}

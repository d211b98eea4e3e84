/*
 * Couples an editable component with the kind of change applied to it; the constructor fills both
 * properties, which stay freely settable.
 */
using Renravel.Dal.Interface.DataCarrier.Project;

namespace Renravel.Dal.Interface.DataCarrier
{
    public class EditedComponentDco
    {
        public EditableComponentDco EditableComponent { get; set; }

        public ComponentChangeType ChangeType { get; set; }

        public EditedComponentDco(EditableComponentDco editableComponent, ComponentChangeType changeType)
        {
            EditableComponent = editableComponent;
            ChangeType = changeType;
        }
    }
}

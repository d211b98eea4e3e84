/*
 * Inherits all mapping behavior from ViewBehaviorChooserViewFieldEditorPropertyMapper unchanged.
 */
using Renravel.Common.Attribute;

namespace MiriRa.View
{
    [UsedImplicitly]
    public class ViewUploadBehaviorChooserViewFieldEditorPropertyMapper : ViewBehaviorChooserViewFieldEditorPropertyMapper
    {
    }
}

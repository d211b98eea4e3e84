/*
 * Adds no members, so view choosers map exactly like view behavior choosers.
 */
namespace MiriRa.View
{
    public class ViewChooserViewFieldEditorPropertyMapper : ViewBehaviorChooserViewFieldEditorPropertyMapper
    {
    }
}

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <inheritdoc />
    /// <summary>
    /// This class configures the storage of the view, without any view behavior.
    /// </summary>
    public class ViewChooserViewFieldEditor : ViewBehaviorChooserViewFieldEditor
    {
        /// <inheritdoc />
        protected override bool ShowBehaviorChooser => false;
    }
}

namespace Renravel.UI.View.ProjectChooser
{
    /// <summary>
    /// The view of the ProjectChooserMenuItemViewModel view model (a plain user control, not an IView).
    /// </summary>
    public interface IProjectChooserMenuItemView
    {
    }
}

namespace Renravel.UI.View.ProjectChooser
{
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Renravel.Infrastructure.UserInterface;

    /// <summary>
    /// Defines the view model for the open project view
    /// </summary>
    public interface IOpenProjectViewModel : IDataEditorViewModel
    {
        /// <summary>
        /// Gets or sets the currnet project
        /// </summary>
        SelectableProjectDco CurrentProject { get; set; }

        /// <summary>
        /// Gets the selected project
        /// </summary>
        ProjectDco SelectedProject { get; }
    }
}

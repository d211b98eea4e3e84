namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Infrastructure.UserInterface;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the start node editor
    /// </summary>
    public interface IStartNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Gets the add form command
        /// </summary>
        DelegateCommand AddFormCommand { get; }

        /// <summary>
        /// Gets the add update variable data command
        /// </summary>
        DelegateCommand AddUpdateVariableDataCommand { get; }
    }
}

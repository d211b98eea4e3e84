namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.UI.Common.UserControls;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the retrieve event parameters editor
    /// </summary>
    public interface IRetrieveEventParametersNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Gets the command for the add button. It takes no parameter, unlike the delete and edit
        /// commands below, which act on the chosen variable assignment data.
        /// </summary>
        DelegateCommand AddButtonCommand { get; }

        /// <summary>
        /// Gets the add update parameter command
        /// </summary>
        DelegateCommand AddUpdateParameterCommand { get; }

        /// <summary>
        /// Gets the delete parameter command
        /// </summary>
        DelegateCommand<VariableAssignmentData> DeleteParameterCommand { get; }

        /// <summary>
        /// Gets the edit parameter command
        /// </summary>
        DelegateCommand<VariableAssignmentData> EditParameterCommand { get; }
    }
}

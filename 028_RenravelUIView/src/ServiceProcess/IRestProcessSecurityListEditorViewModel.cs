namespace Renravel.UI.View.ServiceProcess
{
    using System.Collections.ObjectModel;

    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the list of rest security parameters of a rest service process
    /// definition. Edit and delete commands take the chosen parameter; add and navigate commands
    /// take none.
    /// </summary>
    public interface IRestProcessSecurityListEditorViewModel : IModelEditorComponentViewModel<IRestServiceProcessDefinition>
    {
        /// <summary>
        /// The command to add a new rest security parameter
        /// </summary>
        DelegateCommand AddSecurityCommand { get; set; }

        /// <summary>
        /// Command to edit a selected rest security
        /// </summary>
        DelegateCommand<IRestSecurityParameter> EditSecurityCommand { get; set; }

        /// <summary>
        /// Command to delete a selected rest security
        /// </summary>
        DelegateCommand<IRestSecurityParameter> DeleteSecurityCommand { get; set; }

        /// <summary>
        /// Command to navigate to the rest service process or model definition that provides the parameters
        /// </summary>
        DelegateCommand NavigateToModelCommand { get; set; }

        /// <summary>
        /// List of security parameters in the rest security definition
        /// </summary>
        ObservableCollection<IRestSecurityParameter> SecurityParameters { get; set; }
    }
}

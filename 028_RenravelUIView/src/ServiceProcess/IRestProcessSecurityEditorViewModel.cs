namespace Renravel.UI.View.ServiceProcess
{
    using System.Collections.ObjectModel;

    using Renravel.Common.Utility.ExternalBehavior.RestService;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;

    /// <summary>
    /// Defines the view model for editing one custom security parameter of a rest service process,
    /// choosing its security type and parameter name.
    /// </summary>
    public interface IRestProcessSecurityEditorViewModel : IDataEditorViewModel
    {
        /// <summary>
        /// Gets or sets the rest service process definition that owns the security parameter being
        /// edited.
        /// </summary>
        IRestServiceProcessDefinition ModelDefinition { get; set; }

        /// <summary>
        /// Gets the rest service reference definition. It is read-only here, so the editor can read
        /// but not replace the referenced service.
        /// </summary>
        IRestServiceReferenceDefinition ServiceReferenceDefinition { get; }

        /// <summary>
        /// The rest custom security parameter to edit
        /// </summary>
        IRestSecurityParameter RestSecurityParameter { get; set; }

        /// <summary>
        /// List of available security types
        /// </summary>
        ObservableCollection<RestSecurityType> AvailableSecurityTypes { get; set; }

        /// <summary>
        /// List of available parameter names associated with the current security settings
        /// </summary>
        ObservableCollection<string> AvailableSecurityParameterNames { get; set; }

        /// <summary>
        /// THe selected security type
        /// </summary>
        RestSecurityType SelectedRestSecurityType { get; set; }

        /// <summary>
        /// The selected parameter associated with the parameter
        /// </summary>
        string SelectedRestSecurityParameterName { get; set; }
    }
}

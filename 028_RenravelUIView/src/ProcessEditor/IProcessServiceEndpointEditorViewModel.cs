namespace Renravel.UI.View.ProcessEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Process;

    using Prism.Commands;

    /// <summary>
    /// Defines the service endpoint editor view model
    /// </summary>
    public interface IProcessServiceEndpointEditorViewModel : IDataEditorViewModel
    {
        /// <summary>
        /// Gets or sets the change monitor for the associated model
        /// </summary>
        ChangeMonitor ChangeMonitor { get; set; }

        /// <summary>
        /// Gets or sets the process model
        /// </summary>
        IProcessDefinition ProcessDefinition { get; set; }

        /// <summary>
        /// Gets or sets the command for the add/update input button
        /// </summary>
        DelegateCommand AddUpdateInputButtonCommand { get; set; }

        /// <summary>
        /// Gets a value indicating whether this service is a rest based one or another type
        /// </summary>
        bool IsRestEndpoint { get; set; }

        /// <summary>
        /// Gets a value indicating whether the editor is in add mode
        /// </summary>
        bool InAddHeaderMode { get; set; }

        /// <summary>
        /// Gets a value indicating whether the editor is in add mode for query parameters
        /// </summary>
        bool InAddQueryMode { get; set; }

        /// <summary>
        /// Gets a value indicating whether the editor is in edit mode
        /// </summary>
        bool InEditHeaderMode { get; set; }

        /// <summary>
        /// Gets a value indicating whether the editor is in edit mode for query parameters
        /// </summary>
        bool InEditQueryMode { get; set; }
    }
}

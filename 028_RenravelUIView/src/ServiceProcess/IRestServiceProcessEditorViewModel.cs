namespace Renravel.UI.View.ServiceProcess
{
    using Renravel.Common.Utility.ExternalBehavior.RestService;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;

    /// <summary>
    /// Defines the view model for the service process editor view
    /// </summary>
    public interface IRestServiceProcessEditorViewModel : IEditorViewModel, IAcceptsParameters<RestServiceProcessEditorNavigationParameters>, ILibraryProviderViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the service process is in edit mode
        /// </summary>
        /// <remarks>
        /// Edit mode is when the Service Information property is not null, this is determined by the Service Initiator property.
        /// </remarks>
        bool IsEditMode { get; }

        /// <summary>
        /// Get or sets the instance of Rest Service Information
        /// </summary>
        RestServiceInformation ServiceInformation { get; set; }
    }
}

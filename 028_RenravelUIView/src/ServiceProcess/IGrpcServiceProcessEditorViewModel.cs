namespace Renravel.UI.View.ServiceProcess
{
    using System.Collections.ObjectModel;

    using Renravel.Common.Utility.ExternalBehavior.RestService;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;

    /// <summary>
    /// Defines the view model for the service process editor view
    /// </summary>
    public interface IGrpcServiceProcessEditorViewModel: IEditorViewModel, IAcceptsParameters<GrpcServiceProcessEditorNavigationParameters>, ILibraryProviderViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Gets a value indicating whether the service process is in edit mode
        /// </summary>
        /// <remarks>
        /// Edit mode is when the Service Information property is not null, this is determined by the Service Initiator property.
        /// </remarks>
        bool IsEditMode { get; }

        /// <summary>
        /// Gets or sets the selected method for the proxy call
        /// </summary>
        string Method { get; set; }

        /// <summary>
        /// Gets the selected methods available in the selected service and configuration name
        /// </summary>
        ObservableCollection<string> Methods { get; }

        /// <summary>
        /// Gets or sets the name of the process
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Gets the namespace
        /// </summary>
        string Namespace { get; }

        /// <summary>
        /// Gets or sets the selected service name
        /// </summary>
        string ServiceName { get; set; }

        /// <summary>
        /// Gets or sets the gRPC service name
        /// </summary>
        string GrpcServiceName { get; set; }

        /// <summary>
        /// Gets the service namespace
        /// </summary>
        string ServiceNamespace { get; set; }
    }
}

namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.WebService;
    using Renravel.UI.View.DataTransferEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the gRPC service reference data transfer list editor
    /// </summary>
    public interface IGrpcServiceReferenceDataTransferListEditorViewModel : IServiceReferenceDataTransferListEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

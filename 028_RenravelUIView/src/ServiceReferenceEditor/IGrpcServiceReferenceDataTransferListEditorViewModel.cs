namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.WebService;
    using Renravel.UI.View.DataTransferEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="GrpcServiceReferenceDataTransferListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IGrpcServiceReferenceDataTransferListEditorViewModel : IServiceReferenceDataTransferListEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Common.Identifiers;
    using MiriRa.WebService;

    /// <summary>
    /// Defines the view model for the gRPC service reference tag list editor
    /// </summary>
    public interface IGrpcServiceReferenceTagListEditorViewModel : IServiceReferenceTagListEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Infrastructure;
    using Renravel.Common;
    using MiriRa.WebService;
    using MiriRa.Common;
    using Renravel.Infrastructure.Composition;
    using Renravel.Common.Identifiers;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using Renravel.UI.Common;

    /// <summary>
    /// Defines the view model for the gRPC reference detail list editor
    /// </summary>
    public interface IGrpcReferenceDetailListEditorViewModel : IServiceReferenceDetailListEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

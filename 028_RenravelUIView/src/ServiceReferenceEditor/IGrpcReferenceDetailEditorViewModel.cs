namespace Renravel.UI.View.ServiceReferenceEditor
{
    using MiriRa.WebService;
    using System.Windows;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the gRPC reference detail editor
    /// </summary>
    public interface IGrpcReferenceDetailEditorViewModel : IServiceReferenceDetailEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

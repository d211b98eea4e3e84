namespace Renravel.UI.View.ServiceReferenceEditor
{
    using MiriRa.WebService;
    using System.Windows;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="GrpcReferenceDetailEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IGrpcReferenceDetailEditorViewModel : IServiceReferenceDetailEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

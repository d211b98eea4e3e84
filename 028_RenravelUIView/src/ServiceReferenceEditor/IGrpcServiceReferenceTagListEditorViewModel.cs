namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Common.Identifiers;
    using MiriRa.WebService;

    /// <summary>
    /// The members of <see cref="GrpcServiceReferenceTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IGrpcServiceReferenceTagListEditorViewModel : IServiceReferenceTagListEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

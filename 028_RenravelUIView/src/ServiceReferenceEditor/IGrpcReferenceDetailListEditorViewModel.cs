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
    /// The members of <see cref="GrpcReferenceDetailListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IGrpcReferenceDetailListEditorViewModel : IServiceReferenceDetailListEditorViewModel<IGrpcServiceReferenceDefinition>
    {

    }
}

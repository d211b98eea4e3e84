namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Common;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;

    /// <summary>
    /// The members of <see cref="SoapReferenceDetailEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface ISoapReferenceDetailEditorViewModel : IServiceReferenceDetailEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}

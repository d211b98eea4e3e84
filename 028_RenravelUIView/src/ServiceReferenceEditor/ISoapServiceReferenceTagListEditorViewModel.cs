namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.UI.View.EntityEditor;
    using MiriRa.WebService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="SoapServiceReferenceTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface ISoapServiceReferenceTagListEditorViewModel : IServiceReferenceTagListEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}

namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.UI.View.EntityEditor;
    using MiriRa.WebService;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the SOAP service reference tag list editor
    /// </summary>
    public interface ISoapServiceReferenceTagListEditorViewModel : IServiceReferenceTagListEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}

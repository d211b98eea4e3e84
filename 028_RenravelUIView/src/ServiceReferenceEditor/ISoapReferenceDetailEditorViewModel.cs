namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Common;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;

    /// <summary>
    /// Defines the view model for the SOAP reference detail editor
    /// </summary>
    public interface ISoapReferenceDetailEditorViewModel : IServiceReferenceDetailEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}

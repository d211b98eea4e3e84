namespace Renravel.UI.View.ServiceReferenceEditor
{
    using Renravel.Common;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;
    using Renravel.UI.Common.UserControls;
    using Renravel.UI.View.DataTransferEditor;
    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the SOAP service reference data transfer list editor
    /// </summary>
    public interface ISoapServiceReferenceDataTransferListEditorViewModel : IServiceReferenceDataTransferListEditorViewModel<ISoapServiceReferenceDefinition>
    {

    }
}

/*
 * Supplies the SOAP-specific step of the generic service-reference data-transfer list editor,
 * which is how a new data transfer is opened. The navigation parameters built by the base class
 * pass through unchanged.
 */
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

    public class
        SoapServiceReferenceDataTransferListEditorViewModel : ServiceReferenceDataTransferListEditorViewModel<
            ISoapServiceReferenceDefinition>, ISoapServiceReferenceDataTransferListEditorViewModel
    {
        public SoapServiceReferenceDataTransferListEditorViewModel(IServiceReferenceDataTransferListEditorView view)
            : base(view)
        {
        }

        /// <summary>
        /// Opens the SOAP data-transfer editor in the primary workspace region rather than a modal
        /// window, with no wait cursor around the navigation call.
        /// </summary>
        protected override void ExecuteAddDataTransferCommand(
            DataTransferEditorNavigationParameters dataTransferEditorNavigationParameters)
        {
            NavigationService.Current
                .NavigateTo<DataTransferEditorNavigationParameters, ISoapServiceReferenceDataTransferEditorViewModel>(
                    RegionNames.PrimaryWorkSpace, dataTransferEditorNavigationParameters);
        }
    }
}

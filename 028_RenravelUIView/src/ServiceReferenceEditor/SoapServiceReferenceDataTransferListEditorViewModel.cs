using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using MiriRa.WebService;
using Renravel.UI.View.DataTransferEditor;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	public class SoapServiceReferenceDataTransferListEditorViewModel : ServiceReferenceDataTransferListEditorViewModel<ISoapServiceReferenceDefinition>, ISoapServiceReferenceDataTransferListEditorViewModel
	{
		public SoapServiceReferenceDataTransferListEditorViewModel(IServiceReferenceDataTransferListEditorView view) : base(view)
		{
		}

		protected override void ExecuteAddDataTransferCommand(DataTransferEditorNavigationParameters dataTransferEditorNavigationParameters)
		{
			NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, ISoapServiceReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace, dataTransferEditorNavigationParameters);
		}
	}
}

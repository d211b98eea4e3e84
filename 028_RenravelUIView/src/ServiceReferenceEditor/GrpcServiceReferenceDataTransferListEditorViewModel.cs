/*
 * Specializes the data transfer list editor for gRPC service references, and only decides where
 * the add command goes once the base class has built the navigation parameters.
 */
using Renravel.Infrastructure;
using Renravel.Infrastructure.Navigation;
using MiriRa.WebService;
using Renravel.UI.View.DataTransferEditor;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	public class GrpcServiceReferenceDataTransferListEditorViewModel : ServiceReferenceDataTransferListEditorViewModel<IGrpcServiceReferenceDefinition>, IGrpcServiceReferenceDataTransferListEditorViewModel
	{
		public GrpcServiceReferenceDataTransferListEditorViewModel(IServiceReferenceDataTransferListEditorView view) : base(view)
		{
		}

		protected override void ExecuteAddDataTransferCommand(DataTransferEditorNavigationParameters dataTransferEditorNavigationParameters)
		{
			// Opens the gRPC data transfer editor in the primary workspace region with the library
			// id, definition id and category name from the base class.
			NavigationService.Current.NavigateTo<DataTransferEditorNavigationParameters, IGrpcServiceReferenceDataTransferEditorViewModel>(RegionNames.PrimaryWorkSpace, dataTransferEditorNavigationParameters);
		}
	}
}

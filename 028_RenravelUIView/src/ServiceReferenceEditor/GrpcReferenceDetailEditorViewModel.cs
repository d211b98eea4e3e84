/*
 * Enables the OK command of the gRPC service reference detail editor only when the name is filled
 * in, the address is set, the editor is unlocked and the name is not a duplicate.
 */
using System;
using MiriRa.WebService;
using System.Windows;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	public class GrpcReferenceDetailEditorViewModel : ServiceReferenceDetailEditorViewModel<IGrpcServiceReferenceDefinition>, IGrpcReferenceDetailEditorViewModel
	{

		public GrpcReferenceDetailEditorViewModel(IServiceReferenceDetailEditorView view) : base(view)
		{
		}

		protected override bool CanExecuteOkCommand()
		{
			if (Name.IsEmpty() || Address.IsEmpty() || SourceEditor.IsLocked) return false;

			// When an existing address is being edited, its Id goes to the duplicate check along
			// with the name; otherwise the name is checked against every address.
			if (ServiceAddress != null)
			{
				return !GrpcServiceReferenceDefinitionService.Current.IsDuplicateServiceAddressName(ModelDefinition.ServiceAddresses, Name, ServiceAddress.Id);
			}

			return !GrpcServiceReferenceDefinitionService.Current.IsDuplicateServiceAddressName(ModelDefinition.ServiceAddresses, Name);
		}
	}
}

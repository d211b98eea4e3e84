/*
 * Non-generic abstract base that fixes the list editor to the general IServiceReferenceDefinition
 * type and adds no behavior of its own.
 */
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	internal abstract class ServiceReferenceDefinitionDataTransferListEditorViewModel : ServiceReferenceDataTransferListEditorViewModel<IServiceReferenceDefinition>
	{
		protected ServiceReferenceDefinitionDataTransferListEditorViewModel(IServiceReferenceDataTransferListEditorView view) : base(view)
		{
		}
	}
}

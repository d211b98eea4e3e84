/*
 * Binds the generic process-list editor base to the general reference and process definition
 * interfaces, remaining abstract.
 */
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	internal abstract class ServiceProcessListEditorViewModel :
		ServiceReferenceProcessListEditorViewModel<IServiceReferenceDefinition, IServiceProcessDefinition>
	{
		protected ServiceProcessListEditorViewModel(IServiceReferenceProcessListEditorView view) : base(view)
		{
		}
	}
}

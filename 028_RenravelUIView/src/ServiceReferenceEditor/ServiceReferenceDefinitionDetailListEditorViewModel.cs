/*
 * Abstract base that fixes the list editor view model to service reference definitions and passes
 * the view through to the generic base.
 */
namespace Renravel.UI.View.ServiceReferenceEditor
{
	using MiriRa.WebService;

	internal abstract class ServiceReferenceDefinitionDetailListEditorViewModel : ServiceReferenceDetailListEditorViewModel<IServiceReferenceDefinition>
	{
		protected ServiceReferenceDefinitionDetailListEditorViewModel(IServiceReferenceDetailListEditorView view) : base(view)
		{
		}
	}
}

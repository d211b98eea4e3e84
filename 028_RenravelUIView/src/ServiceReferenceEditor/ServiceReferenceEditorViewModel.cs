/*
 * Fixes the generic service reference editor view model to IServiceReferenceDefinition, passing
 * the view straight to its base.
 */
using Renravel.Infrastructure.Composition;
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    internal abstract class ServiceReferenceEditorViewModel : ServiceReferenceEditorViewModel<IServiceReferenceDefinition>
    {
        protected ServiceReferenceEditorViewModel(IServiceReferenceEditorView view) : base(view)
        {
        }
    }
}

/*
 * Abstract base that fixes the detail editor's definition type to IServiceReferenceDefinition and
 * passes the view to the base.
 */
using MiriRa.WebService;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    internal abstract class ServiceReferenceDefinitionDetailEditorViewModel : ServiceReferenceDetailEditorViewModel<IServiceReferenceDefinition>
    {
        protected ServiceReferenceDefinitionDetailEditorViewModel(IServiceReferenceDetailEditorView o) : base(o)
        {
        }
    }
}

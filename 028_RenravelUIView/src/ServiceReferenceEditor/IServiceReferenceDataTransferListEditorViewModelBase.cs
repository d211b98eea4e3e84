using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The part of IServiceReferenceDataTransferListEditorViewModel&lt;TModelDefinition&gt; that doesn't depend on the kind of service reference; the view binds to it.
    /// </summary>
    public interface IServiceReferenceDataTransferListEditorViewModelBase : IViewModel
    {
    }
}

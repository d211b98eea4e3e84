using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    /// <summary>
    /// The view of the ServiceReferenceDataTransferListEditorViewModel view model.
    /// </summary>
    public interface IServiceReferenceDataTransferListEditorView : IView
    {
    }
}

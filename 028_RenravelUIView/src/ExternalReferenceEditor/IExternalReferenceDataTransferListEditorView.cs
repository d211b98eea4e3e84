using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalReferenceEditor
{
    /// <summary>
    /// The view of the ExternalReferenceDataTransferListEditorViewModel view model.
    /// </summary>
    public interface IExternalReferenceDataTransferListEditorView : IView
    {
    }
}

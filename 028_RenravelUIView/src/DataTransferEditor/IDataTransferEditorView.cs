using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.DataTransferEditor
{
    /// <summary>
    /// The view of the DataTransferEditorViewModel view model.
    /// </summary>
    public interface IDataTransferEditorView : IView
    {
    }
}

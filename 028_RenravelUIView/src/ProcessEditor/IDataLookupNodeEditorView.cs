using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the DataLookupNodeEditorViewModel view model.
    /// </summary>
    public interface IDataLookupNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ListLookupNodeEditorViewModel view model.
    /// </summary>
    public interface IListLookupNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.QueryServiceEditor
{
    /// <summary>
    /// The view of the QueryServiceEditorViewModel view model.
    /// </summary>
    public interface IQueryServiceEditorView : IView
    {
    }
}

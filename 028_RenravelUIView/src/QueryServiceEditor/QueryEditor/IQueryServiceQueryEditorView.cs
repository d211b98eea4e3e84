using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.QueryServiceEditor.QueryEditor
{
    /// <summary>
    /// The view of the QueryServiceQueryEditorViewModel view model.
    /// </summary>
    public interface IQueryServiceQueryEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the TagEditorViewModel view model.
    /// </summary>
    public interface ITagEditorView : IView
    {
    }
}

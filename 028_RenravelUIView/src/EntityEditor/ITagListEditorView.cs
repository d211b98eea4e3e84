using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    /// The view of the TagListEditorViewModel view model.
    /// </summary>
    public interface ITagListEditorView : IView
    {
    }
}

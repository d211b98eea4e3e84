using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the CommentNodeEditorViewModel view model.
    /// </summary>
    public interface ICommentNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the DeleteNodeEditorViewModel view model.
    /// </summary>
    public interface IDeleteNodeEditorView : IView
    {
    }
}

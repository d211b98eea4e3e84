using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the SelectOptionsNodeEditorViewModel view model.
    /// </summary>
    public interface ISelectOptionsNodeEditorView : IView
    {
    }
}

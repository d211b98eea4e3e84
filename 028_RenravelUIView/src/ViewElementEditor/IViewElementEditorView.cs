using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the ViewElementEditorViewModel view model.
    /// </summary>
    public interface IViewElementEditorView : IView
    {
    }
}

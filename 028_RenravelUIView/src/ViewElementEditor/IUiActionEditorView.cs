using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the UiActionEditorViewModel view model.
    /// </summary>
    public interface IUiActionEditorView : IView
    {
    }
}

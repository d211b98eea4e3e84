using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the UiActionNodeEditorViewModel view model.
    /// </summary>
    public interface IUiActionNodeEditorView : IView
    {
    }
}

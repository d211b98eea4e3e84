using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the DisplayFieldListEditorViewModel view model.
    /// </summary>
    public interface IDisplayFieldListEditorView : IView
    {
    }
}

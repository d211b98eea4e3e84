using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the DisplayFieldEditorViewModel view model.
    /// </summary>
    public interface IDisplayFieldEditorView : IView
    {
    }
}

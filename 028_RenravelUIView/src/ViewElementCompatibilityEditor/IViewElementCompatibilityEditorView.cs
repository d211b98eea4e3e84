using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
    /// <summary>
    /// The view of the ViewElementCompatibilityEditorViewModel view model.
    /// </summary>
    public interface IViewElementCompatibilityEditorView : IView
    {
    }
}

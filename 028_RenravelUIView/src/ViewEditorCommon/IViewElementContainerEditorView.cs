using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// The view of the ViewElementContainerEditorViewModel view model.
    /// </summary>
    public interface IViewElementContainerEditorView : IView
    {
    }
}

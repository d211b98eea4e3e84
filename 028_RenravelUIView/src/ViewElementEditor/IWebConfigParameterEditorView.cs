using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// The view of the WebConfigParameterEditorViewModel view model.
    /// </summary>
    public interface IWebConfigParameterEditorView : IView
    {
    }
}

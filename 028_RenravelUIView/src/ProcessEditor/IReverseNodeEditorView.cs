using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ReverseNodeEditorViewModel view model.
    /// </summary>
    public interface IReverseNodeEditorView : IView
    {
    }
}

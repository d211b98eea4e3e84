using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the SaveNodeEditorViewModel view model.
    /// </summary>
    public interface ISaveNodeEditorView : IView
    {
    }
}

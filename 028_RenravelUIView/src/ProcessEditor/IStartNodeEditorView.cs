using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the StartNodeEditorViewModel view model.
    /// </summary>
    public interface IStartNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the AssignNodeEditorViewModel view model.
    /// </summary>
    public interface IAssignNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ExecuteProcessNodeEditorViewModel view model.
    /// </summary>
    public interface IExecuteProcessNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the RunExternalProcessNodeEditorViewModel view model.
    /// </summary>
    public interface IRunExternalProcessNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the RunAsynchronousEventNodeEditorViewModel view model.
    /// </summary>
    public interface IRunAsynchronousEventNodeEditorView : IView
    {
    }
}

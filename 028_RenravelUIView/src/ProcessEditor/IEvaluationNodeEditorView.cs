using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the EvaluationNodeEditorViewModel view model.
    /// </summary>
    public interface IEvaluationNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the DecisionNodeEditorViewModel view model.
    /// </summary>
    public interface IDecisionNodeEditorView : IView
    {
    }
}

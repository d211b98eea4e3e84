using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the TestDecisionNodeEditorViewModel view model.
    /// </summary>
    public interface ITestDecisionNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the RunWebServiceNodeEditorViewModel view model.
    /// </summary>
    public interface IRunWebServiceNodeEditorView : IView
    {
    }
}

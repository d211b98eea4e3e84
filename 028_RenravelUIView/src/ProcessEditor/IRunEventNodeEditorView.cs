using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the RunEventNodeEditorViewModel view model.
    /// </summary>
    public interface IRunEventNodeEditorView : IView
    {
    }
}

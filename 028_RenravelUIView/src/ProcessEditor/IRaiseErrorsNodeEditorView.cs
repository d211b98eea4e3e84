using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the RaiseErrorsNodeEditorViewModel view model.
    /// </summary>
    public interface IRaiseErrorsNodeEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ValidationNodeEditorViewModel view model.
    /// </summary>
    public interface IValidationNodeEditorView : IView
    {
    }
}

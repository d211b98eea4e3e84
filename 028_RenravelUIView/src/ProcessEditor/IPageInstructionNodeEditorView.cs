using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the PageInstructionNodeEditorViewModel view model.
    /// </summary>
    public interface IPageInstructionNodeEditorView : IView
    {
    }
}

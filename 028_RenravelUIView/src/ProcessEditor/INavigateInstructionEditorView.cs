using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the NavigateInstructionEditorViewModel view model.
    /// </summary>
    public interface INavigateInstructionEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the DisplayInstructionEditorViewModel view model.
    /// </summary>
    public interface IDisplayInstructionEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ValueInstructionEditorViewModel view model.
    /// </summary>
    public interface IValueInstructionEditorView : IView
    {
    }
}

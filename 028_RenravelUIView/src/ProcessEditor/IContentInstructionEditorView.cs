using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ContentInstructionEditorViewModel view model.
    /// </summary>
    public interface IContentInstructionEditorView : IView
    {
    }
}

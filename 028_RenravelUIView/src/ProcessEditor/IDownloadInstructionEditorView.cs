using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the DownloadInstructionEditorViewModel view model.
    /// </summary>
    public interface IDownloadInstructionEditorView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The view of the ProcessEditorViewModel view model.
    /// </summary>
    public interface IProcessEditorView : IView
    {
    }
}

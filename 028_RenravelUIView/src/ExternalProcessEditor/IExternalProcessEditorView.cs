using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalProcessEditor
{
    /// <summary>
    /// The view of the ExternalProcessEditorViewModel view model.
    /// </summary>
    public interface IExternalProcessEditorView : IView
    {
    }
}

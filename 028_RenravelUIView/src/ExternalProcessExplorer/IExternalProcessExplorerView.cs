using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalProcessExplorer
{
    /// <summary>
    /// The view of the ExternalProcessExplorerViewModel view model.
    /// </summary>
    public interface IExternalProcessExplorerView : IView
    {
    }
}

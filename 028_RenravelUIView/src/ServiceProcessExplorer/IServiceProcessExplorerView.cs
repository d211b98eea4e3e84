using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceProcessExplorer
{
    /// <summary>
    /// The view of the ServiceProcessExplorerViewModel view model.
    /// </summary>
    public interface IServiceProcessExplorerView : IView
    {
    }
}

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessExplorer
{
    /// <summary>
    /// The view of the ProcessExplorerViewModel view model.
    /// </summary>
    public interface IProcessExplorerView : IView
    {
    }
}

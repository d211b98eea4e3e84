using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceExplorer
{
    /// <summary>
    /// The view of the ServiceExplorerViewModel view model.
    /// </summary>
    public interface IServiceExplorerView : IView
    {
    }
}

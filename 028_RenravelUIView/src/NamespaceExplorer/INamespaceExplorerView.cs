using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.NamespaceExplorer
{
    /// <summary>
    /// The view of the NamespaceExplorerViewModel view model.
    /// </summary>
    public interface INamespaceExplorerView : IView
    {
    }
}

/*
 * Declares the service process explorer view model. It accepts
 * ServiceProcessExplorerNavigationParameters, supplies library and project context, and exposes a
 * hierarchical diagram with a command taking a callable-model node.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using MiriRa.Common;
using MiriRa.Process;
using Renravel.UI.View.ProcessExplorer;
using Prism.Commands;

namespace Renravel.UI.View.ServiceProcessExplorer
{
    public interface IServiceProcessExplorerViewModel
        : IViewModel,
        ILibraryProviderViewModel,
        IProjectProviderViewModel,
        IAcceptsParameters<ServiceProcessExplorerNavigationParameters>
    {
        IHierarchicalDiagramModel DiagramModel { get; set; }

        DelegateCommand<CallableModelHierarchicalNode> NavigateToModelCommand { get; set; }
    }
}

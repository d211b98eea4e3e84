namespace Renravel.UI.View.ServiceExplorer
{
    using Renravel.Infrastructure.Composition;
    using MiriRa.Process;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the service explorer view
    /// </summary>
    public interface IServiceExplorerViewModel : IViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Gets or sets the command to navigate to a selected behavior
        /// </summary>
        DelegateCommand<IProcessDefinition> NavigateToBehaviorCommand { get; set; }

        /// <summary>
        /// Gets or sets the selected rest service category item
        /// </summary>
        RestServiceCategoryViewItem SelectedRestServiceCategoryItem { get; set; }

        /// <summary>
        /// Gets or sets the selected gRPC service owner item. It sits beside the selected rest
        /// service category item, so the explorer keeps a separate selection for each service kind.
        /// </summary>
        GrpcServiceOwnerModelViewItem SelectedGrpcServiceOwnerItem { get; set; }
    }
}

namespace Renravel.UI.View.NamespaceExplorer
{
    using Renravel.Common;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.Common;

    using Prism.Commands;

    /// <summary>
    /// Defines the namespace explorer view model
    /// </summary>
    public interface INamespaceExplorerViewModel : IViewModel, IAcceptsParameters<NamespaceExplorerNavigationParameters>, ILibraryProviderViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Gets a value indicating whether all the nodes under the root node are expanded
        /// </summary>
        bool AreAllNodesExpanded { get; }

        /// <summary>
        /// Gets or sets the command to toggle the filtered model types
        /// </summary>
        DelegateCommand<ModelType?> ChangeFilteredModelTypesCommand { get; set; }

        /// <summary>
        /// Gets or sets the delete model command
        /// </summary>
        DelegateCommand<IModelDefinition> DeleteModelCommand { get; set; }

        /// <summary>
        /// Gets or sets the diagram model
        /// </summary>
        IHierarchicalDiagramModel DiagramModel { get; set; }

        /// <summary>
        /// Gets or sets the command to edit a model namespace
        /// </summary>
        DelegateCommand<IModelDefinition> EditModelNamespaceCommand { get; set; }

        /// <summary>
        /// Gets a value indicating whether the library can be edited
        /// </summary>
        bool IsLibraryEditable { get; }

        /// <summary>
        /// Gets or sets the command to navigate to a model command
        /// </summary>
        DelegateCommand<IModelDefinition> NavigateToModelCommand { get; set; }

        /// <summary>
        /// Updates the viewmodel to include the given node as the selected namespace
        /// </summary>
        /// <param name="selectedNode"> The node being selected. </param>
        void UpdateSelectedNamespace(NamespaceNode selectedNode);
    }
}

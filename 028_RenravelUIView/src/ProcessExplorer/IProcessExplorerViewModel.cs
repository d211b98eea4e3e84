namespace Renravel.UI.View.ProcessExplorer
{
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.Common;

    using Prism.Commands;

    /// <summary>
    /// Describes the direction of a process call with the query process as center
    /// </summary>
    public enum DirectionOfCall
    {
        /// <summary>
        /// No direction, root
        /// </summary>
        Root,
        
        /// <summary>
        /// Descendant of the query process
        /// </summary>
        Descendant,

        /// <summary>
        /// Ancestor of the query process
        /// </summary>
        Ancestor
    }

    /// <summary>
    /// Defines the process explower view model
    /// </summary>
    public interface IProcessExplorerViewModel : IViewModel, ILibraryProviderViewModel, IProjectProviderViewModel, IAcceptsParameters<ProcessExplorerNavigationParameters>
    {
        /// <summary>
        /// Gets or sets the diagram model
        /// </summary>
        IHierarchicalDiagramModel DiagramModel { get; set; }

        /// <summary>
        /// Gets the navigate to process command
        /// </summary>
        DelegateCommand<ProcessHierarchicalNode> NavigateToProcessCommand { get; }
    }
}

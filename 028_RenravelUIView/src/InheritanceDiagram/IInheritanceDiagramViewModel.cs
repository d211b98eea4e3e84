namespace Renravel.UI.View.InheritanceDiagram
{
    using Renravel.Common;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.Common;
    using Renravel.UI.Common.UserControls.SearchComboBox;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for an inheritance diagram view
    /// </summary>
    public interface IInheritanceDiagramViewModel : IViewModel, IProjectProviderViewModel, IAcceptsParameters<InheritanceDiagramNavigationParameters>
    {
        /// <summary>
        /// Gets or sets the model diagram for the underlying diagram view
        /// </summary>
        IHierarchicalDiagramModel DiagramModel { get; set; }

        /// <summary>
        /// Gets or sets the command to navigate to a specified model
        /// </summary>
        DelegateCommand<IInheritanceModel> NavigateToModelCommand { get; set; }

        /// <summary>
        /// Gets or sets the command to navigate to a model from a search region
        /// </summary>
        DelegateCommand<QuickSearchResult> NavigateToSearchResultCommand { get; set; }

        /// <summary>
        /// Gets the other model type that is not that of the current definition
        /// </summary>
        /// <remarks>
        /// Will throw an exception if the model type is not binary or the definition is not a model definition
        /// </remarks>
        ModelType OtherInheritanceModelType { get; }

        /// <summary>
        /// Maps the inheritance of the source model definition
        /// </summary>
        void MapInheritance();
    }
}

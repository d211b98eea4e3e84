namespace Renravel.UI.View.ProjectEditor
{
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;

    /// <summary>
    /// Defines the view model for the project model selector view
    /// </summary>
    public interface IProjectModelSelectorViewModel : IProjectProviderViewModel, IViewModel, IAcceptsParameters<ProjectModelSelectorNavigationParameters>
    {
        /// <summary>
        /// Gets a value indicating whether the model panel is visible
        /// </summary>
        bool IsModelPanelvisible { get; }

        /// <summary>
        /// Gets or sets the selected category
        /// </summary>
        CategoryTagChooserViewItem SelectedCategory { get; set; }

        /// <summary>
        /// Gets or sets the selected model
        /// </summary>
        ModelChooserViewItem SelectedModel { get; set; }
    }
}

namespace Renravel.UI.View.Home
{
    using System.Collections.ObjectModel;

    using Renravel.Infrastructure.Composition;
    using MiriRa.Project;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the library home view
    /// </summary>
    public interface ILibraryHomeViewModel : IViewModel, IProjectProviderViewModel
    {
        /// <summary>
        /// Gets or sets a value indicating whether the project location is available.
        /// </summary>
        bool IsLocationAvailable { get; set; }

        /// <summary>
        /// Gets a value indicating whether the project is under version control.
        /// </summary>
        bool IsProjectUnderVersionControl { get; }

        /// <summary>
        /// Gets the collection of libraries included in the project
        /// </summary>
        ObservableCollection<ILibraryDefinition> Libraries { get; }

        /// <summary>
        /// Gets or sets the command to navigate to the namespace explorer for a library
        /// </summary>
        DelegateCommand<ILibraryDefinition> NavigateToNamespaceExplorerCommand { get; set; }

        /// <summary>
        /// Gets the location of the project.
        /// </summary>
        string ProjectLocation { get; }

        /// <summary>
        /// Gets the name of the project.
        /// </summary>
        string ProjectName { get; }

        /// <summary>
        /// Gets or sets the action to publish a library
        /// </summary>
        DelegateCommand<ILibraryDefinition> PublishLibraryCommand { get; set; }
        /// <summary>
        /// Gets or sets the command to edit the dependencies of a library. Like the other library
        /// commands, it takes the library definition the action applies to as its parameter, so
        /// bindings must pass an item from Libraries rather than the project itself.
        /// </summary>
        DelegateCommand<ILibraryDefinition> EditDependenciesCommand { get; set; }
    }
}

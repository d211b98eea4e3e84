namespace Renravel.UI.View.NamespaceExplorer
{
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;
    using MiriRa.Project;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the move entity view
    /// </summary>
    public interface IMoveEntityViewModel : IAcceptsParameters<MoveEntityNavigationParameters>, IDataEditorViewModel
    {
        /// <summary>
        /// Gets the entity definition to be moved
        /// </summary>
        IEntityDefinition EntityDefinition { get; }

        /// <summary>
        /// Gets or sets the library definition that the entity will be moved to
        /// </summary>
        ILibraryDefinition LibraryDefinition { get; set; }

        /// <summary>
        /// Gets or sets the name of the entity
        /// </summary>
        string Name { get; set; }
    }
}

namespace Renravel.UI.View.ProcessEditor
{
    using System.Collections.ObjectModel;

    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Entity;

    using Prism.Commands;

    /// <summary>
    /// Defines the view model for the reverse node editor
    /// </summary>
    public interface IReverseNodeEditorViewModel : IProcessNodeViewModel
    {
        /// <summary>
        /// Gets or sets the entity name
        /// </summary>
        string EntityName { get; set; }

        /// <summary>
        /// Gets the excluded entities
        /// </summary>
        ObservableCollection<IEntityDefinition> ExcludedEntities { get; }

        /// <summary>
        /// Gets the remove entity command
        /// </summary>
        DelegateCommand<IEntityDefinition> RemoveEntityCommand { get; }
    }
}

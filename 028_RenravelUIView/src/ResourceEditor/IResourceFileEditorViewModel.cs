namespace Renravel.UI.View.ResourceEditor
{
    using System;

    using Renravel.Common.Identifiers;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using MiriRa.Project;

    /// <summary>
    /// Defines the view model for the resource file editor view
    /// </summary>
    public interface IResourceFileEditorViewModel : IEditorViewModel, IAcceptsParameters<ResourceFileEditorNavigationParameters>
    {
        /// <summary>
        /// Gets or sets the post-save processing actions
        /// </summary>
        Action PostSaveProcessingAction { get; set; }

        /// <summary>
        /// Gets or sets the unique id that identifies the name
        /// </summary>
        Identifier ResourceId { get; set; }

        /// <summary>
        /// Gets or sets the theme name
        /// </summary>
        string ThemeName { get; set; }

        /// <summary>
        /// Gets or sets the library definition
        /// </summary>
        ILibraryDefinition LibraryDefinition { get; set; }
    }
}

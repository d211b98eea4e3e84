/*
 * Declares the resource editor view model contract on IViewModel. It holds a library definition
 * and a theme, each chosen from a get-only observable collection, along with a new theme name,
 * thumbnails with a flag for showing them, and a command to add a resource.
 */
namespace Renravel.UI.View.ResourceEditor
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Threading;
    using Renravel.Common.Extension;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Project;
    using MiriRa.View;
    using JetBrains.Annotations;
    using Prism.Commands;
    using Prism.Regions;
    using PropertyChanged;

    /// <summary>
    /// Defines the view model for the resource editor view
    /// </summary>
    public interface IResourceEditorViewModel : IViewModel
    {
        DelegateCommand AddResourceCommand { get; set; }
        /// <summary>
        /// IsLibraryProject and ShowThumbnails are get-only, so they can change only inside the
        /// implementation.
        /// </summary>
        bool IsLibraryProject { get; }
        /// <summary>
        /// The get-only ObservableCollection members can have their contents changed and notified,
        /// but they can never be replaced through this interface.
        /// </summary>
        ObservableCollection<ILibraryDefinition> LibraryDefinitions { get; }
        ObservableCollection<SelectableTheme> SelectableThemes { get; }
        ILibraryDefinition SelectedLibraryDefinition { get; set; }
        SelectableTheme SelectedTheme { get; set; }
        /// <summary>
        /// NewThemeName is a plain settable string, and nothing in this type ties it to
        /// SelectableThemes.
        /// </summary>
        string NewThemeName { get; set; }
        bool ShowThumbnails { get; }
        ObservableCollection<Thumbnail> Thumbnails { get; }
    }
}

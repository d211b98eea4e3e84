/*
 * Declares the project chooser view model contract on IViewModel: the chosen project definition,
 * commands to open or create a project, the menu item collection, and a flag for showing tiles.
 */
namespace Renravel.UI.View.ProjectChooser
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using Renravel.Common;
    using Renravel.Common.Events;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.Configuration;
    using MiriRa.Events;
    using MiriRa.Project;
    using MiriRa.Taxonomy;
    using Renravel.UI.View.ExceptionPresenter;
    using Renravel.UI.View.Home;
    using Renravel.UI.View.ProjectEditor;
    using Prism.Commands;
    using Prism.Events;
    using Prism.Regions;

    /// <summary>
    /// Defines the view model for the project chooser view
    /// </summary>
    public interface IProjectChooserViewModel : IViewModel
    {
        /// <summary>
        /// KeepAlive and ProjectDefinition are get-only, so neither can be written through this
        /// interface.
        /// </summary>
        bool KeepAlive { get; }
        IProjectDefinition ProjectDefinition { get; }
        /// <summary>
        /// OpenProjectCommand is typed as the general ICommand while NewProjectCommand is a Prism
        /// DelegateCommand. Only NewProjectCommand therefore exposes RaiseCanExecuteChanged to
        /// callers that hold this interface.
        /// </summary>
        ICommand OpenProjectCommand { get; set; }
        DelegateCommand NewProjectCommand { get; set; }
        /// <summary>
        /// ProjectChooserMenuItems is settable as well as observable. Bindings see a replaced
        /// instance only if the implementation raises a property change for it, while edits to its
        /// contents notify on their own.
        /// </summary>
        ObservableCollection<ProjectChooserMenuItem> ProjectChooserMenuItems { get; set; }
        bool ShowProjectChooserTiles { get; set; }
    }
}

/*
 * Declares the project editor view model contract, an IViewModel that also accepts
 * ProjectEditorNavigationParameters. It holds the project's name, group, type, location and
 * database flag, plus the libraries it can use with one selected. It also provides commands to
 * create, update or cancel, to synchronize a library, and to open or close a localization panel.
 * IsInEditMode and IsInCreateMode are get-only, so a binding can read the mode but cannot set it.
 */
namespace Renravel.UI.View.ProjectEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using Renravel.Common;
    using Renravel.Common.Configuration;
    using Renravel.Common.Encryption;
    using Renravel.Common.Events;
    using Renravel.Common.Exception;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Analysis;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.Configuration;
    using MiriRa.Entity;
    using MiriRa.Events;
    using MiriRa.Project;
    using MiriRa.View;
    using Prism.Commands;
    using Prism.Regions;

    /// <summary>
    /// Defines the view model for the project editor view
    /// </summary>
    public interface IProjectEditorViewModel : IViewModel, IAcceptsParameters<ProjectEditorNavigationParameters>
    {
        IProjectDefinition ProjectDefinition { get; }
        /// <summary>
        /// AvailableLibraries is a settable IEnumerable rather than an observable collection, so
        /// the interface promises no collection change notices. A new set reaches bindings only by
        /// setting the property, and AreLibrariesLoading sits beside it as a settable flag.
        /// </summary>
        IEnumerable<SelectableLibrary> AvailableLibraries { get; set; }
        bool AreLibrariesLoading { get; set; }
        bool ShowLocalizationOptions { get; set; }
        SelectableLibrary SelectedLibrary { get; set; }
        /// <summary>
        /// ProjectLocations is get-only while ProjectLocation is settable, so a view can pick a
        /// LocationDco but cannot replace the list.
        /// </summary>
        ObservableCollection<LocationDco> ProjectLocations { get; }
        ProjectType ProjectType { get; set; }
        string ProjectGroup { get; set; }
        string ProjectName { get; set; }
        LocationDco ProjectLocation { get; set; }
        /// <summary>
        /// ChooseLibrariesHeaderText is get-only, so its text can only come from the
        /// implementation.
        /// </summary>
        String ChooseLibrariesHeaderText { get; }
        Boolean IsDatabaseEnabled { get; set; }
        bool IsImplementationProject { get; }
        bool IsInEditMode { get; }
        bool IsInCreateMode { get; }
        /// <summary>
        /// SynchronizeLibraryCommand and ShowLocalizationPanelCommand take the SelectableLibrary to
        /// act on. CloseLocalizationPanelCommand and the create, cancel and update commands take no
        /// parameter.
        /// </summary>
        DelegateCommand<SelectableLibrary> SynchronizeLibraryCommand { get; set; }
        DelegateCommand<SelectableLibrary> ShowLocalizationPanelCommand { get; set; }
        DelegateCommand CloseLocalizationPanelCommand { get; set; }
        DelegateCommand CreateProjectEditorCommand { get; set; }
        DelegateCommand CancelCommand { get; set; }
        DelegateCommand UpdateProjectEditorCommand { get; set; }
    }
}

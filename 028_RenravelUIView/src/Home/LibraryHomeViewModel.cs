/*
 * Backs the library home screen. It exposes the current project's top-level libraries as a lazily
 * built observable collection, and offers commands to add a library, edit the project, edit a
 * library's dependencies, browse a library's namespaces and publish a library. The constructor
 * pairs each subscription to the project-reload, library-created and location-availability events
 * with its unsubscribe action through AutoCleanupAction. Reload and create events rebuild the
 * library list in place, while availability events update a flag that publishing checks. The edit
 * and publish handlers run checks first and show a warning dialog instead of navigating or
 * publishing when a check fails.
 */
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Configuration;
using MiriRa.Events;
using MiriRa.Project;
using Prism.Commands;
using Prism.Events;
using Renravel.UI.View.NamespaceExplorer;
using Renravel.UI.View.ProjectEditor;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Environment = System.Environment;

namespace Renravel.UI.View.Home
{
  public class LibraryHomeViewModel : ViewModelBase, ILibraryHomeViewModel
  {
    #region Properties
    private readonly ILibraryDefinitionService _libraryDefinitionService;
    /// <summary>
    /// Created on the first read of Libraries, then cleared and refilled rather than replaced, so
    /// bindings keep observing the same collection instance.
    /// </summary>
    private ObservableCollection<ILibraryDefinition> _libraryDefinitions;
    public override string Title => ProjectName;
    /// <summary>
    /// Reads the static current project on every access, so this and the properties derived from it
    /// follow whichever project is current when read, not the one present at construction.
    /// </summary>
    public IProjectDefinition ProjectDefinition { get { return MiriRa.Project.ProjectDefinition.Current; } }
    public string ProjectName { get { return ProjectDefinition.Name; } }
    public string ProjectLocation { get { return ProjectDefinition.LocationDco.Name; } }
    /// <summary>
    /// The first get fills the collection through RefreshLibraries. Later gets return that same
    /// instance, which the event handlers refresh.
    /// </summary>
    public ObservableCollection<ILibraryDefinition> Libraries
    {
      get
      {
        if ( _libraryDefinitions == null )
        {
          RefreshLibraries();
        }
        return _libraryDefinitions;
      }
    }
    /// <summary>
    /// True only when the current project's location type equals the single value compared here;
    /// every other location type gives false.
    /// </summary>
    public bool IsProjectUnderVersionControl { get { return MiriRa.Project.ProjectDefinition.Current.LocationDco.LocationType == LocationType.TeamFoundationServer; } }
    private bool _locationIsAvailable;
    /// <summary>
    /// Set to true in the constructor and changed afterwards only by
    /// LocationAvailabilityChangeEvent_Handler. Publishing is refused while it is false.
    /// </summary>
    public bool IsLocationAvailable
    {
      get { return _locationIsAvailable; }
      set
      {
        // An equal assignment returns before either notification, so repeated availability events
        // reporting the same state raise nothing.
        if ( _locationIsAvailable == value ) return;

        OnPropertyChanging( nameof( IsLocationAvailable ) );
        _locationIsAvailable = value;
        OnPropertyChanged( nameof( IsLocationAvailable ) );
      }
    }

    DelegateCommand _addLibraryCommand;
    public DelegateCommand AddLibraryCommand
    {
      get { return _addLibraryCommand; }
      set
      {
        if ( Equals( _addLibraryCommand, value ) ) return;
        OnPropertyChanging(nameof(AddLibraryCommand));
        _addLibraryCommand = value;
        OnPropertyChanged(nameof(AddLibraryCommand));
      }
    }

    DelegateCommand<ILibraryDefinition> _navigateToNamespaceExplorerCommand;
    public DelegateCommand<ILibraryDefinition> NavigateToNamespaceExplorerCommand
    {
      get => _navigateToNamespaceExplorerCommand;
      set
      {
        OnPropertyChanging(nameof(NavigateToNamespaceExplorerCommand));
        if (Equals(_navigateToNamespaceExplorerCommand, value))
          return;
        _navigateToNamespaceExplorerCommand = value;
        OnPropertyChanged(nameof(NavigateToNamespaceExplorerCommand));
      }

    }

    DelegateCommand<ILibraryDefinition> _publishLibraryCommand;
    public DelegateCommand<ILibraryDefinition> PublishLibraryCommand
    {
      get => _publishLibraryCommand;
      set
      {
        OnPropertyChanging(nameof(PublishLibraryCommand));
        if (Equals(_publishLibraryCommand, value))
          return;
        _publishLibraryCommand = value;
        OnPropertyChanged(nameof(PublishLibraryCommand));
      }
    }

    DelegateCommand<ILibraryDefinition> _editDependenciesCommand;
    public DelegateCommand<ILibraryDefinition> EditDependenciesCommand
    {
      get => _editDependenciesCommand;
      set
      {
        OnPropertyChanging(nameof(EditDependenciesCommand));
        if (Equals(_editDependenciesCommand, value))
          return;
        _editDependenciesCommand = value;
        OnPropertyChanged(nameof(EditDependenciesCommand));
      }
    }

    DelegateCommand _editProjectCommand;
    public DelegateCommand EditProjectCommand
    {
      get => _editProjectCommand;
      set
      {
        if ( Equals( _editProjectCommand, value ) ) return;
        OnPropertyChanging(nameof(EditProjectCommand));
        _editProjectCommand = value;
        OnPropertyChanged(nameof(EditProjectCommand));
      }
    }

    #endregion

    #region Constructor

    public LibraryHomeViewModel( ILibraryHomeView view, ILibraryDefinitionService libraryDefinitionService )
      : base( view )
    {
      _libraryDefinitionService = libraryDefinitionService;
      // The location counts as available until an availability event says otherwise, so publishing
      // is not blocked before the first such event arrives.
      IsLocationAvailable = true;

      // Each call pairs a subscribe action with its matching unsubscribe, so all three event
      // subscriptions are registered together with their removal.
      AutoCleanupAction( () => ProjectReloadEndEvent.SubscribeUsing( ProjectReloadEndEvent_Handler ), ProjectReloadEndEvent.UnsubscribeFrom );
      AutoCleanupAction( () => LocationAvailabilityChangeEvent.SubscribeUsing( LocationAvailabilityChangeEvent_Handler ), LocationAvailabilityChangeEvent.UnsubscribeFrom );
      AutoCleanupAction(() => LibraryCreatedEvent.SubscribeUsing(LibraryCreatedEvent_Handler), LibraryCreatedEvent.UnsubscribeFrom);
    }

    #endregion

    #region ConfigureCommands
    /// <summary>
    /// Calls the base first, then assigns each command through its property setter so bindings are
    /// notified of the new instances. AddLibraryCommand opens the add-library view in the dialog
    /// region inline; the others delegate to the handlers below.
    /// </summary>
    protected override void ConfigureCommands()
    {
      base.ConfigureCommands();

      PublishLibraryCommand = new DelegateCommand<ILibraryDefinition>(PublishLibraryCommand_Executed);
      EditDependenciesCommand = new DelegateCommand<ILibraryDefinition>(EditDependenciesCommand_Executed);
      NavigateToNamespaceExplorerCommand = new DelegateCommand<ILibraryDefinition>(NavigateToNamespaceExplorerCommand_Executed);
      AddLibraryCommand = new DelegateCommand( () => NavigationService.Current.NavigateTo<IAddLibraryViewModel>( RegionNames.DialogRegion ) );
      EditProjectCommand = new DelegateCommand(EditProjectCommand_Executed);
    }

    #endregion
    #region Private Methods

    /// <summary>
    /// Reuses the existing collection when there is one, clearing it before refilling, and keeps
    /// only libraries with no ParentLibrary. Example: project libraries A, B (parent A) and C give
    /// the list A, C.
    /// </summary>
    private void RefreshLibraries()
    {
      if ( _libraryDefinitions == null )
      {
        _libraryDefinitions = new ObservableCollection<ILibraryDefinition>();
      }
      else
      {
        _libraryDefinitions.Clear();
      }

      // The project is read afresh here, so after a reload the list reflects the now-current
      // project.
      foreach ( var libraryDefinition in ProjectDefinition.Libraries )
      {
        if ( libraryDefinition.ParentLibrary == null )
        {
          _libraryDefinitions.Add( libraryDefinition );
        }
      }
    }
    #endregion
    #region CommandHandlers
    /// <summary>
    /// Collects the file paths of every batch change of type FileHistoryFetch and passes them with
    /// the project to the editability check. If the project is editable, it opens the dependency
    /// editor in a modal window with the chosen library set on its view model; otherwise it shows
    /// the status's warning.
    /// </summary>
    private void EditDependenciesCommand_Executed( ILibraryDefinition obj )
    {
      // The query is deferred, so no batch is read until something enumerates it.
      var modifiedComponents = from batch in BatchChangeManagementService.Current.BatchChanges
                               where batch.BatchType == BatchType.FileHistoryFetch
                               from file in batch.Files
                               select file.FilePath;

      var status = ProjectEditabilityStatusAssistant.GenerateFrom(ProjectDefinition, modifiedComponents);

      if ( status.IsProjectEditable )
      {
        NavigationService.Current.NavigateTo<IDependencyEditorViewModel>( RegionManager, RegionNames.ViewBoundModalWindow, vm => { vm.LibraryDefinition = obj; } );
      }
      else
      {
        ConfirmationDialogService.Current.Show(ConfirmationType.Warning, status.ErrorMessage, status.ErrorDescription);
      }
    }

    /// <summary>
    /// Uses the same editability gate as the dependency editor but without a modified-file list. On
    /// success it opens the project editor in Modify mode in the primary workspace.
    /// </summary>
    private void EditProjectCommand_Executed()
    {
      ProjectEditabilityStatus status = ProjectEditabilityStatusAssistant.GenerateFrom( ProjectDefinition );
      if ( status.IsProjectEditable )
      {
        NavigationService.Current.NavigateTo<ProjectEditorNavigationParameters, IProjectEditorViewModel>( RegionNames.PrimaryWorkSpace, new ProjectEditorNavigationParameters( ProjectEditorMode.Modify ) );
      }
      else
      {
        ConfirmationDialogService.Current.Show( ConfirmationType.Warning, status.ErrorMessage, status.ErrorDescription );
      }
    }

    /// <summary>
    /// Runs four checks in order under a wait cursor: unsaved files in the primary workspace,
    /// pending changes for this library, location availability, and whether the library is the
    /// latest version. Each later check first tests isLibraryValid, so only the first failing check
    /// shows a warning and the later location-service queries are not made.
    /// </summary>
    private void PublishLibraryCommand_Executed( ILibraryDefinition libraryDefinition )
    {
      using ( WaitCursor.StartWait() )
      {
        var isLibraryValid = true;
        if ( RegionService.Current.DirtyFilesExist( RegionNames.PrimaryWorkSpace ) )
        {
          isLibraryValid = false;
          var message = "The library cannot be published.";
          var description = "You have unsaved changes. Save all changes and try again.";

          ConfirmationDialogService.Current.Show( ConfirmationType.Warning, message, description );
        }

        if ( isLibraryValid && ProjectLocationService.Current.GetComponentsWithPendingChanges( ProjectDefinition, libraryDefinition.LibraryDco ).Any() )
        {
          isLibraryValid = false;
          var message = "The library cannot be published.";
          var description = "You have pending changes. Commit or undo all pending changes and try again.";

          ConfirmationDialogService.Current.Show( ConfirmationType.Warning, message, description );
        }

        if ( isLibraryValid && !IsLocationAvailable )
        {
          isLibraryValid = false;
          var message = "The library cannot be published.";
          var description = "The project location is currently unavailable.";

          ConfirmationDialogService.Current.Show( ConfirmationType.Warning, message, description );
        }

        if ( isLibraryValid && !ProjectLocationService.Current.IsLatestVersion( ProjectDefinition, libraryDefinition ) )
        {
          isLibraryValid = false;
          var message = "The library cannot be published.";
          var description = "It is not the latest version. Sync this project and try again.";

          ConfirmationDialogService.Current.Show( ConfirmationType.Warning, message, description );
        }

        if ( isLibraryValid )
        {
          // The user is asked to confirm only when every check has passed, and the question names
          // the configured library repository location.
          var question = $"Are you sure you want to publish this library?{Environment.NewLine}Store: {MiriRa.Configuration.Settings.Current.LibraryRepositoryLocation.Name}";
          var description = $"Publishing a library cannot be undone.  Are you sure you want to publish?";
          // Publishing happens in the callback and only on a Confirm result; any other result does
          // nothing. The publish call is wrapped in its own wait cursor inside the callback.
          ConfirmationDialogService.Current.Show( ConfirmationType.Question, question, description, confirmationResult =>
            {
              if ( confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm )
              {
                using ( WaitCursor.StartWait() )
                {
                  LibraryRepositoryService.Current.PublishLibrary( ProjectDefinition, libraryDefinition );
                }
              }
            } );
        }
      }
    }

    /// <summary>
    /// Passes only the library's Id to the namespace explorer, which opens in the primary
    /// workspace. The library argument must be non-null, because its Id is read directly.
    /// </summary>
    private void NavigateToNamespaceExplorerCommand_Executed( ILibraryDefinition obj )
    {
      NavigationService.Current.NavigateTo<NamespaceExplorerNavigationParameters, INamespaceExplorerViewModel>( RegionNames.PrimaryWorkSpace, new NamespaceExplorerNavigationParameters( obj.Id ) );
    }
    #endregion
    #region EventHandlers
    /// <summary>
    /// A newly created library may be top-level, so the visible list is rebuilt from the project.
    /// </summary>
    private void LibraryCreatedEvent_Handler(LibraryCreatedEventData obj)
    {
      RefreshLibraries();
    }

    /// <summary>
    /// Both Online and Unchecked count as available, and any other availability value blocks
    /// publishing. Example: Unchecked gives true, so a location that has not been verified does not
    /// block publishing.
    /// </summary>
    private void LocationAvailabilityChangeEvent_Handler( LocationAvailabilityChangeEventData obj )
    {
      IsLocationAvailable = ( obj.Availability == LocationAvailability.Online || obj.Availability == LocationAvailability.Unchecked );
    }

    /// <summary>
    /// After a reload, the list is rebuilt in place from the now-current project, so existing
    /// bindings see the new contents.
    /// </summary>
    private void ProjectReloadEndEvent_Handler( ProjectReloadEndEventData obj )
    {
      RefreshLibraries();
    }
    #endregion
  }
}

/*
 * Drives a dialog that either creates a new project or edits the libraries and settings of the
 * current one. The mode comes from the navigation parameters read in InitializeModel. The
 * repository's libraries are then loaded through BackgroundTaskUtil.ExecuteAsync into
 * SelectableLibrary rows, and checking or unchecking a row cascades across library dependencies,
 * with a stack marking those programmatic changes. The create and update commands are re-queried
 * whenever a property of this view model or a row's check changes. Each run wraps its work in a
 * batch from BatchChangeManagementService and a transaction from ProjectLocationService, rolling
 * back or discarding them on failure.
 */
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

namespace Renravel.UI.View.ProjectEditor
{
   public partial class ProjectEditorViewModel : ViewModelBase, IProjectEditorViewModel
   {
      /// <summary>
      /// Non-empty while AdjustDependentLibrariesOnSelectedChange is cascading IsChecked to other
      /// rows. HandleIsCheckedPropertyChanged uses it to tell those cascaded changes apart from a
      /// direct check. A stack rather than a flag lets nested cascades each push and pop without
      /// clearing the mark for the cascade that started them.
      /// </summary>
      private readonly Stack<SelectableLibrary> _programaticallySettingChecked;

      /// <summary>
      /// Raw repository list kept from LoadingAction so GetLocalizationLibraries can find each
      /// library's child entries by ParentLibraryId.
      /// </summary>
      private IEnumerable<LibraryDco> _availableLibraryDcos;
      private IEnumerable<SelectableLibrary> _availableLibraries;
      private bool _isInitialized;
      /// <summary>
      /// Set while ExecuteCreateCommand runs so that a second invocation during the same run does
      /// nothing; cleared when the run returns normally or when one of its handled steps fails.
      /// </summary>
      private bool _isCreated;
      /// <summary>
      /// Cache for ProjectLocations, filled on first read.
      /// </summary>
      private ObservableCollection<LocationDco> _projectLocations;
      private SelectableLibrary _selectedLibrary;
      private DelegateCommand<SelectableLibrary> _synchronizeLibraryCommand;
      private DelegateCommand<SelectableLibrary> _showLocalizationPanelCommand;
      private DelegateCommand _closeLocalizationPanelCommand;
      private DelegateCommand _createProjectEditorCommand;
      private DelegateCommand _cancelCommand;
      private DelegateCommand _updateProjectEditorCommand;
      private bool _areLibrariesLoading;
      private bool _showLocalizationOptions;
      private ProjectType _projectType;
      private string _projectGroup;
      private string _projectName;
      private LocationDco _projectLocation;
      private bool _isDatabaseEnabled;
      private ProjectEditorMode _projectEditorMode;

      #region overrides

      public override IOperatingContext OperatingContext
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return GlobalContext.Current; }
      }

      public override bool IsNavigationEnabled
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return false; }
      }

      public override string Title
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return (IsInCreateMode ? "New" : "Edit") + " Project"; }
      }

      #endregion overrides

      #region define

      [MethodImpl(MethodImplOptions.NoInlining)]
      public ProjectEditorViewModel(IProjectEditorView view) : base(view)
      {
         _programaticallySettingChecked = new Stack<SelectableLibrary>();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      public override void InitializeModel(NavigationContext navigationContext)
      {
         // A repeated navigation to an initialized view returns here, so the handlers attached in
         // ApplyNavigationParameters and in AvailableLibraries are not added twice and the
         // libraries are not reloaded.
         if (_isInitialized)
         {
            return;
         }

         base.InitializeModel(navigationContext);

         ProjectEditorNavigationParameters navigationParameters = new ProjectEditorNavigationParameters(navigationContext.Parameters);
         // Must run before LoadingAction, because the mode decides which libraries are filtered
         // out of the list and whether rows start locked.
         ApplyNavigationParameters(navigationParameters);

         // Set before the background load starts so both command predicates return false until
         // LoadingAction clears it.
         AreLibrariesLoading = true;
         BackgroundTaskUtil.ExecuteAsync(LoadingAction);

         _isInitialized = true;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      protected override void ConfigureCommands()
      {
         base.ConfigureCommands();
         // Create, update and synchronize get CanExecute predicates, which are re-queried through
         // RaiseCanExecuteChanged from the property and check handlers; the panel and cancel
         // commands have no predicate.
         ShowLocalizationPanelCommand = new DelegateCommand<SelectableLibrary>(ToggleLocalizationPanel);
         CloseLocalizationPanelCommand = new DelegateCommand(HideLocalizationPanel);
         CreateProjectEditorCommand = new DelegateCommand(ExecuteCreateCommand, CanExecuteCreateCommand);
         UpdateProjectEditorCommand = new DelegateCommand(ExecuteUpdateCommand, CanExecuteUpdateCommand);
         SynchronizeLibraryCommand = new DelegateCommand<SelectableLibrary>(ExecuteSynchronizeCommand, CanExecuteSynchronizeLibraryCommand);
         CancelCommand = new DelegateCommand(ExecuteCancelCommand);
      }

      /// <summary>
      /// Returns true only when the exception carries an identifier and the repository locates the
      /// library containing that model. It then shows an information dialog with the exception
      /// message, a blank line, and the library name with its country code appended. For example,
      /// name "Base" with code "FR" becomes "Base (FR)". A false return tells the caller to
      /// rethrow.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private static Boolean HandleMissingDependencyException(MissingDependencyException exception)
      {
         if (exception.Identifier != null)
         {
            LibraryDco libraryOfAffectedIdentity = LibraryRepositoryService.Current.LocateLibraryContainingModelWithId(exception.Identifier);
            if (libraryOfAffectedIdentity != null)
            {
               string libraryName = libraryOfAffectedIdentity.Name;
               if (!String.IsNullOrEmpty(libraryOfAffectedIdentity.LocalizationCountryCode))
               {
                  libraryName += " (" + libraryOfAffectedIdentity.LocalizationCountryCode + ")";
               }

               ConfirmationDialogService.Current.Show(
                  ConfirmationType.DialogInformation,
                  "There is a dependency missing.",
                  String.Format("{1}\r\n\r\nRenravel has located this dependency in the {0} library.", libraryName, exception.Message));
               return true;
            }
         }

         return false;
      }

      #endregion define

      #region properties

      /// <summary>
      /// Read from MiriRa.Project.ProjectDefinition.Current on every access, whatever the editor
      /// mode; ProjectDefinition exposes it only in edit mode.
      /// </summary>
      private IProjectDefinition CurrentProject
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return MiriRa.Project.ProjectDefinition.Current; }
      }

      public IProjectDefinition ProjectDefinition
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get
         {
            // Outside modify mode callers get null, even when a project is globally current.
            if (!IsInEditMode)
            {
               return null;
            }

            return CurrentProject;
         }
      }

      /// <summary>
      /// Wraps each library attached to the current project, plus the localization children of
      /// those wrappers, in new SelectableLibrary objects. With no current project the result is
      /// empty. Union drops duplicates under SelectableLibrary's equality.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private IEnumerable<SelectableLibrary> GetAllLocalizabeLibrariesIncludingCore()
      {
         if (CurrentProject != null)
         {
            List<SelectableLibrary> importedLibraries = CurrentProject.AttachedLibraries
               .Select(CreateProjectSelectableLibrary)
               .ToList();

            return importedLibraries.Union(importedLibraries.SelectMany(library => library.AvailableLocalizationLibraries));
         }

         else
         {
            return Enumerable.Empty<SelectableLibrary>();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private SelectableLibrary CreateProjectSelectableLibrary(ILibraryDefinition libraryDefinition)
      {
         // Rows built here start locked in modify mode and unlocked otherwise.
         return new SelectableLibrary(libraryDefinition.LibraryDco, GetProjectLocalizationLibraries(libraryDefinition), ProjectEditorMode)
         {
            IsLocked = ProjectEditorMode == ProjectEditorMode.Modify
         };
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private IEnumerable<SelectableLibrary> GetProjectLocalizationLibraries(ILibraryDefinition library)
      {
         // Only top-level libraries carry localization children, so a child gets an empty list and
         // the tree is at most two levels deep.
         if (library.LibraryDco.ParentLibraryId != null)
         {
            return Enumerable.Empty<SelectableLibrary>();
         }

         return library.LocalizationLibraries.Values.Convert(CreateProjectSelectableLibrary).ToList();
      }

      public IEnumerable<SelectableLibrary> AvailableLibraries
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _availableLibraries; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // AllAvailableLibraries is computed from this value, so its notifications surround the
            // change together with this property's own.
            OnPropertyChanging(nameof(AllAvailableLibraries));
            OnPropertyChanging(nameof(AvailableLibraries));

            if (Equals(AvailableLibraries, value))
            {
               return;
            }

            _availableLibraries = value;

            // Each top-level row and each of its localization children is subscribed, so a check
            // on any row reaches HandleIsCheckedPropertyChanged.
            foreach (SelectableLibrary library in value)
            {
               library.PropertyChanged += HandleIsCheckedPropertyChanged;
               foreach (SelectableLibrary nestedLibrary in library.AvailableLocalizationLibraries)
               {
                  nestedLibrary.PropertyChanged += HandleIsCheckedPropertyChanged;
               }
            }

            OnPropertyChanged(nameof(AllAvailableLibraries));
            OnPropertyChanged(nameof(AvailableLibraries));
         }
      }

      /// <summary>
      /// Flattens the two-level tree into top-level rows followed by their localization children,
      /// recomputed on each read. For example, A with children A1 and A2 plus B without children
      /// gives A, B, A1, A2.
      /// </summary>
      private IEnumerable<SelectableLibrary> AllAvailableLibraries
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return AvailableLibraries.Union(AvailableLibraries.SelectMany(library => library.AvailableLocalizationLibraries)); }
      }

      public bool AreLibrariesLoading
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _areLibrariesLoading; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Equal values return early, so no notification is raised and the command handlers
            // attached in ApplyNavigationParameters are not triggered.
            if (_areLibrariesLoading == value)
            {
               return;
            }

            OnPropertyChanging(nameof(AreLibrariesLoading));
            _areLibrariesLoading = value;
            OnPropertyChanged(nameof(AreLibrariesLoading));
         }
      }

      public bool ShowLocalizationOptions
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _showLocalizationOptions; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (_showLocalizationOptions == value)
            {
               return;
            }

            OnPropertyChanging(nameof(ShowLocalizationOptions));
            _showLocalizationOptions = value;
            OnPropertyChanged(nameof(ShowLocalizationOptions));
         }
      }


      public SelectableLibrary SelectedLibrary
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _selectedLibrary; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Re-assigning the current selection returns here, which leaves
            // ShowLocalizationOptions untouched; ToggleLocalizationPanel depends on that.
            if (Equals(_selectedLibrary, value))
            {
               return;
            }

            OnPropertyChanging(nameof(SelectedLibrary));
            _selectedLibrary = value;
            OnPropertyChanged(nameof(SelectedLibrary));

            // Only top-level rows are unmarked. The panel is closed on every real change, and then
            // the new row, if any, is marked.
            foreach (SelectableLibrary lib in AvailableLibraries)
            {
               lib.IsSelected = false;
            }

            ShowLocalizationOptions = false;

            if (_selectedLibrary != null)
            {
               _selectedLibrary.IsSelected = true;
            }
         }
      }

      public ObservableCollection<LocationDco> ProjectLocations
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _projectLocations ?? (_projectLocations = ProjectLocationService.Current.LoadProjectLocations().ToObservable()); }
      }

      public ProjectType ProjectType
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _projectType; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (_projectType == value)
            {
               return;
            }

            // IsImplementationProject is derived from ProjectType, so its notifications are raised
            // alongside.
            OnPropertyChanging(nameof(IsImplementationProject));
            OnPropertyChanging(nameof(ProjectType));
            _projectType = value;
            OnPropertyChanged(nameof(IsImplementationProject));
            OnPropertyChanged(nameof(ProjectType));
         }
      }

      public string ProjectGroup
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _projectGroup; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Ordinal comparison, so a change in letter case alone counts as a change and
            // re-queries the commands.
            if (String.Equals(_projectGroup, value, StringComparison.Ordinal))
            {
               return;
            }

            OnPropertyChanging(nameof(ProjectGroup));
            _projectGroup = value;
            OnPropertyChanged(nameof(ProjectGroup));
         }
      }

      public string ProjectName
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _projectName; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Same ordinal rule as ProjectGroup: a case-only edit counts as a change.
            if (String.Equals(_projectName, value, StringComparison.Ordinal))
            {
               return;
            }

            OnPropertyChanging(nameof(ProjectName));
            _projectName = value;
            OnPropertyChanged(nameof(ProjectName));
         }
      }

      public LocationDco ProjectLocation
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _projectLocation; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (Equals(_projectLocation, value))
            {
               return;
            }

            OnPropertyChanging(nameof(ProjectLocation));
            _projectLocation = value;
            OnPropertyChanged(nameof(ProjectLocation));
         }
      }

      public String ChooseLibrariesHeaderText
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return "Choose Libraries from " + MiriRa.Configuration.Settings.Current.LibraryRepositoryLocation.Name; }
      }

      public Boolean IsDatabaseEnabled
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _isDatabaseEnabled; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (_isDatabaseEnabled == value)
            {
               return;
            }

            OnPropertyChanging(nameof(IsDatabaseEnabled));
            _isDatabaseEnabled = value;
            OnPropertyChanged(nameof(IsDatabaseEnabled));
         }
      }

      /// <summary>
      /// Computed from ProjectType and kept current by the notifications the ProjectType setter
      /// raises.
      /// </summary>
      public bool IsImplementationProject
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return (ProjectType == ProjectType.Implementation); }
      }

      public bool IsInEditMode
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return ProjectEditorMode == ProjectEditorMode.Modify; }
      }

      public bool IsInCreateMode
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return ProjectEditorMode == ProjectEditorMode.Create; }
      }

      private ProjectEditorMode ProjectEditorMode
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _projectEditorMode; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (_projectEditorMode == value)
            {
               return;
            }

            // Title, IsInEditMode, IsInCreateMode and ProjectDefinition are all computed from the
            // mode, so each gets changing and changed notifications around the store.
            OnPropertyChanging(nameof(IsInEditMode));
            OnPropertyChanging(nameof(ProjectDefinition));
            OnPropertyChanging(nameof(IsInCreateMode));
            OnPropertyChanging(nameof(Title));
            OnPropertyChanging(nameof(ProjectEditorMode));
            _projectEditorMode = value;
            OnPropertyChanged(nameof(IsInEditMode));
            OnPropertyChanged(nameof(ProjectDefinition));
            OnPropertyChanged(nameof(IsInCreateMode));
            OnPropertyChanged(nameof(Title));
            OnPropertyChanged(nameof(ProjectEditorMode));
         }
      }

      #endregion properties

      #region load

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ApplyNavigationParameters(ProjectEditorNavigationParameters navigationParameters)
      {
         ProjectEditorMode = navigationParameters.ProjectEditorMode;

         // In modify mode the form is seeded from the current project before the handler is
         // attached, so the seeding assignments do not go through it.
         if (navigationParameters.ProjectEditorMode == ProjectEditorMode.Modify)
         {
            ProjectName = CurrentProject.Name;
            ProjectLocation = CurrentProject.LocationDco;
            ProjectType = CurrentProject.ProjectType;
            ProjectGroup = CurrentProject.Group;
            IsDatabaseEnabled = CurrentProject.IsDatabaseEnabled;

            PropertyChanged += HandleStateChangeForEditModeProperties;
         }
         else
         {
            // In create mode the handler is attached first, so the database flag assignment below
            // already passes through it; the checkbox starts enabled.
            PropertyChanged += HandleStateChangeForCreateModeProperties;
            IsDatabaseEnabled = true;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void LoadingAction()
      {
         // Runs on the task started by BackgroundTaskUtil.ExecuteAsync in InitializeModel.
         _availableLibraryDcos = LibraryRepositoryService.Current.RetrieveAvailableLibraries();

         // Only top-level libraries become rows, since children are reached through each wrapper,
         // and in edit mode libraries already attached to the project are left out. For example,
         // with A attached and the repository holding A, B and B's child B1, the list is one row B
         // with child B1.
         AvailableLibraries = _availableLibraryDcos
            .Where(o => o.ParentLibraryId == null && !IsLibraryProjectDependency(o))
            .Convert(GetSelectableLibrary)
            .ToList();

         // Clears the selection before CheckDependentLibraries, which may check the core row and
         // so select it through the IsChecked handler.
         SelectedLibrary = null;

         CheckDependentLibraries();

         // Cleared last. The PropertyChanged handler attached in ApplyNavigationParameters reacts
         // to this change like any other, so the matching command is re-queried once loading ends.
         AreLibrariesLoading = false;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool IsLibraryProjectDependency(LibraryDco o)
      {
         // Short-circuits in create mode, so CurrentProject is not read there.
         return IsInEditMode && CurrentProject.AttachedLibraries.Any(library => library.Id == o.Id);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CheckDependentLibraries()
      {
         // In modify mode every row is first unlocked. Rows whose library holds a used entity or
         // view element pack are then locked again, so the lock marks only libraries the project
         // still draws models from.
         if (ProjectEditorMode == ProjectEditorMode.Modify)
         {
            List<IModelDefinition> selectedModels = new List<IModelDefinition>(GetSelectedEntities());
            selectedModels.AddRange(GetSelectedViewElementPacks());

            foreach (var library in AllAvailableLibraries)
            {
               library.IsLocked = false;
            }

            // Distinct collapses the models of one library to a single lookup by Id across all
            // rows, children included.
            foreach (Identifier identifier in selectedModels.Select(model => model.LibraryDefinition.IfNotNull(library => library.Id, null)).Distinct())
            {
               SelectableLibrary library = AllAvailableLibraries.FirstOrDefault(o => o.Id == identifier);
               if (library != null)
               {
                  library.IsLocked = true;
               }
            }
         }

         // The core library, matched by the configured name among top-level rows only, is checked
         // and locked in both modes; if no row matches, nothing changes.
         String coreLibraryName = MiriRa.Configuration.Settings.Current.CoreLibraryName;
         SelectableLibrary coreLibrary = AvailableLibraries.FirstOrDefault(library => library.Name == coreLibraryName && library.Parent == null);
         if (coreLibrary != null)
         {
            coreLibrary.IsChecked = true;
            coreLibrary.IsLocked = true;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private HashSet<IEntityDefinition> GetSelectedEntities()
      {
         // The dependency map is computed once over all project libraries before the starting set
         // is chosen.
         EntityDependencyAnalysisResult entityAnalysisResult = EntityDependencyEvaluationService.Current.EvaluateAllEntityDependencies(CurrentProject.Libraries, GlobalContext.Current);
         HashSet<IEntityDefinition> entities;
         // Implementation projects start from the entities their implementation library uses;
         // other projects start from every entity in the attached libraries.
         if (IsImplementationProject)
         {
            entities = new HashSet<IEntityDefinition>(ImplementationManagementService.Current.FindUsedEntities(CurrentProject.ImplementationLibrary, OperatingContext));
         }
         else
         {
            entities = new HashSet<IEntityDefinition>(CurrentProject.AttachedLibraries.SelectMany(library => library.EntityDefinitions));
         }

         // Iterates a snapshot so the set can grow inside the loop. Only map entries of the
         // starting entities are added, not entries of entities added here. For example, start
         // {E1} with map E1→{E2} and E2→{E3} yields {E1, E2}.
         foreach (IEntityDefinition entity in entities.ToList())
         {
            if (entityAnalysisResult.DependencyMap.TryGetValue(entity, out HashSet<IEntityDefinition> dependentEntities))
            {
               entities.AddRange(dependentEntities);
            }
         }

         return entities;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private HashSet<IViewElementPackDefinition> GetSelectedViewElementPacks()
      {
         HashSet<IViewElementPackDefinition> viewElementPacks = new HashSet<IViewElementPackDefinition>();
         // Implementation projects collect three groups: base packs changed locally, packs used by
         // any container whose library is the implementation library, and the pack each extended
         // pack was merged from. Other projects take every pack of the attached libraries.
         if (IsImplementationProject)
         {
            List<IExtendedViewElementPackDefinition> changedBaseViewElementPacks = ImplementationManagementService.Current.FindViewElementPacksWithLocalChanges(CurrentProject.ImplementationLibrary).ToList();
            if (changedBaseViewElementPacks.Any())
            {
               viewElementPacks.AddRange(changedBaseViewElementPacks);
            }

            ElementPackDependencyAnalysisResult result = ElementPackDependencyEvaluationService.Current.EvaluateAllElementPackDependencies(GlobalContext.Current);
            foreach (KeyValuePair<IViewElementPackDefinition, HashSet<IViewElementContainerDefinition>> elementPackEntry in result.ViewElementPackUsages)
            {
               if (elementPackEntry.Value.Any(o => Equals(CurrentProject.ImplementationLibrary, o.LibraryDefinition)))
               {
                  viewElementPacks.Add(elementPackEntry.Key);
               }
            }

            // Extended packs found by either earlier step pull in their MergedFrom pack, so the
            // library holding that base pack is also locked by CheckDependentLibraries.
            var changedViewElementPacks = viewElementPacks.OfType<IExtendedViewElementPackDefinition>().ToList();

            if (changedViewElementPacks.Any())
            {
               foreach (var changedViewElementPack in changedViewElementPacks)
               {
                  viewElementPacks.Add(changedViewElementPack.MergedFrom);
               }
            }
         }
         else
         {
            viewElementPacks = new HashSet<IViewElementPackDefinition>(CurrentProject.AttachedLibraries.SelectMany(library => library.ViewElementPackDefinitions));
         }

         return viewElementPacks;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private SelectableLibrary GetSelectableLibrary(LibraryDco o)
      {
         // Rows created during load start locked in modify mode; CheckDependentLibraries then
         // unlocks the ones not in use.
         return new SelectableLibrary(o, GetLocalizationLibraries(o), ProjectEditorMode) { IsLocked = ProjectEditorMode == ProjectEditorMode.Modify };
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private IEnumerable<SelectableLibrary> GetLocalizationLibraries(LibraryDco o)
      {
         if (o.ParentLibraryId != null)
         {
            return Enumerable.Empty<SelectableLibrary>();
         }

         // Scans the whole repository list once for each top-level library to find its children.
         IEnumerable<LibraryDco> childLibraries = _availableLibraryDcos.Where(libraryDco => libraryDco.ParentLibraryId == o.Id);
         return childLibraries.Convert(GetSelectableLibrary).ToList();
      }

      #endregion load

      #region event handler

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleStateChangeForEditModeProperties(object sender, PropertyChangedEventArgs e)
      {
         // Attached to this view model's own PropertyChanged, so any property change, including
         // AreLibrariesLoading and the mode-derived ones, re-queries the update command.
         UpdateProjectEditorCommand.RaiseCanExecuteChanged();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleStateChangeForCreateModeProperties(object sender, PropertyChangedEventArgs e)
      {
         // Create-mode counterpart of the handler above, re-querying the create command on any
         // property change.
         CreateProjectEditorCommand.RaiseCanExecuteChanged();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HandleIsCheckedPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Other row properties, such as IsSelected set from SelectedLibrary, are ignored.
         if (e.PropertyName == nameof(SelectableLibrary.IsChecked))
         {
            SelectableLibrary library = (SelectableLibrary) sender;
            // The cascade runs for direct and cascaded changes alike, so each row checked inside a
            // cascade starts its own nested cascade, which is how dependencies spread
            // transitively.
            AdjustDependentLibrariesOnSelectedChange(library);

            // The stack is empty only in the outermost handler, after its cascade has popped. So
            // only a top-level row checked outside a cascade becomes the selection, and rows
            // checked as dependencies leave the selection alone.
            if (library.Parent == null && !_programaticallySettingChecked.Any() && library.IsChecked)
            {
               SelectedLibrary = library;
            }

            // Command re-evaluation likewise waits for the outermost handler, running once per
            // direct change instead of once per cascaded row.
            if (!_programaticallySettingChecked.Any())
            {
               CreateProjectEditorCommand.RaiseCanExecuteChanged();
               UpdateProjectEditorCommand.RaiseCanExecuteChanged();
            }
         }
      }

      /// <summary>
      /// Checking a row checks everything it depends on, transitively. Unchecking a row unchecks
      /// every row whose dependency set contains it. For example, if A depends on B and B on C,
      /// checking A checks B and C, and unchecking C unchecks A and B.
      /// </summary>
      [MethodImpl(MethodImplOptions.NoInlining)]
      private void AdjustDependentLibrariesOnSelectedChange(SelectableLibrary library)
      {
         // Pushed before any IsChecked assignment so that the handlers those assignments trigger
         // see a non-empty stack. The finally block pops it even when a nested handler throws.
         _programaticallySettingChecked.Push(library);

         try
         {
            if (library.IsChecked)
            {
               foreach (SelectableLibrary dependentLibrary in GetDependentLibrariesSelection(library))
               {
                  dependentLibrary.IsChecked = true;
               }
            }
            else
            {
               // Scans every row, children included, and recomputes each row's dependency set to
               // find those that need the unchecked library.
               foreach (SelectableLibrary inverseDependentLibrary in AllAvailableLibraries)
               {
                  if (GetDependentLibrariesSelection(inverseDependentLibrary).Contains(library))
                  {
                     inverseDependentLibrary.IsChecked = false;
                  }
               }
            }
         }
         finally
         {
            _programaticallySettingChecked.Pop();
         }
      }

      #endregion event handler

      #region create

      [MethodImpl(MethodImplOptions.NoInlining)]
      private ProjectDco CreateProject()
      {
         // Theme, spinner, locale, content path, view size and version come from current settings;
         // type, name, group, location and the database flag come from the form.
         ProjectDco newProject = new ProjectDco(ProjectType, GuidIdentifier.NewGuid, ProjectName, ProjectGroup)
         {
            LocationDco = ProjectLocation,
            DefaultTheme = MiriRa.Configuration.Settings.Current.DefaultViewTheme,
            DefaultSpinner = MiriRa.Configuration.Settings.Current.DefaultViewSpinner,
            DefaultLocale = MiriRa.Configuration.Settings.Current.DefaultViewLocale,
            DefaultContentPath = MiriRa.Configuration.Settings.Current.DefaultViewContentBasePath,
            DefaultViewSize = MiriRa.Configuration.Settings.Current.DefaultViewSize,
            RenravelVersion = MiriRa.Configuration.Settings.Current.RenravelVersion,
            IsDatabaseEnabled = IsDatabaseEnabled
         };

         // Only implementation projects get an encryption key: a freshly generated GUID, encrypted
         // with a password built from the configured default key followed by the new project's id.
         if (ProjectType == ProjectType.Implementation)
         {
            string pass = MiriRa.Configuration.Settings.Current.DefaultKey + newProject.Id.Value;
            newProject.ProjectEncryptionKey = EncryptionUtil.Encrypt(GuidIdentifier.NewGuid.Value, pass);
         }
         else
         {
            // Non-implementation projects never keep the database flag, whatever the checkbox
            // shows.
            newProject.IsDatabaseEnabled = false;
         }

         return newProject;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private LibraryDco CreateLibrary()
      {
         // Only implementation projects get their own library, named after the project; other
         // types pass null to ProjectLocationService.CreateProject.
         if (ProjectType == ProjectType.Implementation)
         {
            return new LibraryDco(LibraryType.Implementation, GuidIdentifier.NewGuid, ProjectName);
         }
         else
         {
            return null;
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void CorrectImportInformation()
      {
         // importedLibraries describes the state before the edit: rows matching a library already
         // in the project, plus new wrappers for each attached library and its localization
         // children.
         List<SelectableLibrary> importedLibraries = AllAvailableLibraries.Where(library => CurrentProject.Libraries.Any(projectLibrary => projectLibrary.Id == library.Id)).ToList();
         importedLibraries.AddRange(GetAllLocalizabeLibrariesIncludingCore());

         // The database flag is written to the project configuration before any import or delete,
         // inside the transaction opened by ExecuteUpdateCommand.
         CurrentProject.IsDatabaseEnabled = IsDatabaseEnabled;
         ProjectLocationService.Current.UpdateProjectConfiguration(CurrentProject);

         if (CurrentProject.ProjectType == ProjectType.Implementation)
         {
            ILibraryDefinition implementationLibrary = ProjectDefinition.ImplementationLibrary;
            // Implementation projects also rewrite their implementation library's configuration.
            ProjectLocationService.Current.UpdateLibraryConfiguration(ProjectDefinition, implementationLibrary);
         }

         //Reimport all libraries who are selected
         List<SelectableLibrary> selectedLibraries = AllAvailableLibraries.Where(library => library.IsChecked).ToList();

         // Newly checked libraries are those checked now minus the pre-edit set, compared through
         // HashSet with SelectableLibrary equality; each remaining one is imported once.
         HashSet<SelectableLibrary> selectableLibraries = new HashSet<SelectableLibrary>(selectedLibraries);
         selectableLibraries.ExceptWith(importedLibraries);
         foreach (SelectableLibrary selectableLibrary in selectableLibraries)
         {
            ProjectLocationService.Current.ImportLibrary(CurrentProject, selectableLibrary.LibraryDco);
         }

         // Delete all libraries who are not selected anymore
         List<SelectableLibrary> unselectedImports = importedLibraries.Where(library => library.IsChecked == false)
            .ToList();

         //Delete child libraries first
         foreach (SelectableLibrary unselectedLibrary in unselectedImports.Where(library => library.Parent != null))
         {
            ProjectLocationService.Current.DeleteLibrary(CurrentProject, unselectedLibrary.LibraryDco, OperatingContext);
         }

         //Delete parent libraries
         foreach (SelectableLibrary unselectedLibrary in unselectedImports.Where(library => library.Parent == null))
         {
            ProjectLocationService.Current.DeleteLibrary(CurrentProject, unselectedLibrary.LibraryDco, OperatingContext);
         }

         // The reload list unites the checked rows with wrappers built again for the project's
         // attached libraries at this point, after the imports and deletes above.
         List<LibraryDco> newImportedLibraries = selectedLibraries.Union(GetAllLocalizabeLibrariesIncludingCore())
            .Select(library => library.LibraryDco).ToList();

         // For ImplementationBase projects located in a sandbox folder, attached libraries not yet
         // in the list are appended, compared by LibraryDco equality.
         if (CurrentProject.ProjectType == ProjectType.ImplementationBase && CurrentProject.LocationDco.LocationType == LocationType.SandboxFolder)
         {
            IEnumerable<LibraryDco> projectLibraries = CurrentProject.AttachedLibraries.Select(library => library.LibraryDco).Except(newImportedLibraries);
            newImportedLibraries.AddRange(projectLibraries);
         }

         if (CurrentProject.ProjectType == ProjectType.Implementation)
         {
            // Implementation projects also pass their own implementation library to the reload.
            newImportedLibraries.Add(CurrentProject.ImplementationLibrary.LibraryDco);
         }

         // The project is reloaded from exactly this list, which ends the reconciliation.
         ProjectChooser.ProjectLoader.ReloadFromLibraryPaths(newImportedLibraries);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ToggleLocalizationPanel(SelectableLibrary library)
      {
         // With the panel open for A, opening it for B changes the selection, which closes the
         // panel, and the toggle then opens it for B. Opening it for A again leaves the selection
         // unchanged, so the toggle closes it.
         SelectedLibrary = library;
         ShowLocalizationOptions = !ShowLocalizationOptions;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void HideLocalizationPanel()
      {
         ShowLocalizationOptions = false;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void SynchronizeLibraryAction(SelectableLibrary library)
      {
         // The order is wait cursor, library batch, then transaction. A failure inside rolls the
         // transaction back and rethrows into the outer catch, which discards the batch and
         // rethrows again, so both are undone.
         using (WaitCursor.StartWait())
         {
            BatchChangeManagementService.Current.OpenLibraryBatch(library.LibraryDco, CurrentProject.Id);
            try
            {
               ProjectLocationService.Current.BeginTransaction(CurrentProject);
               try
               {
                  // Re-checks that the library belongs to the project; if not, the batch is closed
                  // without synchronizing.
                  if (CanExecuteSynchronizeLibraryCommand(library))
                  {
                     Trace.WriteLine("Synchronizing " + library.LibraryDco);
                     LibraryRepositoryService.Current.SynchronizeRemoteLibrary(library.LibraryDco, CurrentProject);
                  }
                  BatchChangeManagementService.Current.Close();
               }

               catch (Exception)
               {
                  ProjectLocationService.Current.RollbackTransaction();
                  throw;
               }
            }
            catch (Exception)
            {
               BatchChangeManagementService.Current.Discard();
               throw;
            }

            // Reached only on success, after the batch was closed; the transaction is ended with
            // DiscardTransaction.
            ProjectLocationService.Current.DiscardTransaction();
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool HandleConflictWithPendingSynchronizations(SelectableLibrary library, List<SelectableLibrary> libraries)
      {
         libraries.Add(library);
         bool hasPendingSynchronization = BatchChangeManagementService.Current.BatchChanges.Any(batch => batch.BatchType == BatchType.LibrarySynchronization && libraries.Any(dependency => dependency.Id == batch.LibraryId));

         if (hasPendingSynchronization)
         {
            ConfirmationDialogService.Current.Show(
               ConfirmationType.DialogInformation,
               "Cannot synchronize library",
               library.Name + " or one of its dependencies already has a pending synchronization which must first " +
               "be committed or undone.");
            return true;
         }

         return false;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private ProjectEditabilityStatus GetProjectEditabilityStatus()
      {
         // Collects the file paths touched by pending library synchronization and patch batches;
         // the assistant decides from these and ProjectDefinition whether an update may go ahead.
         IEnumerable<String> batchChangesFilePaths = BatchChangeManagementService.Current
            .BatchChanges
            .Where(batch => batch.BatchType == BatchType.LibrarySynchronization || batch.BatchType == BatchType.Patch)
            .SelectMany(batch => batch.Files.Select(file => file.FilePath));
         return ProjectEditabilityStatusAssistant.GenerateFrom(ProjectDefinition, batchChangesFilePaths);
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool CanExecuteSynchronizeLibraryCommand(SelectableLibrary library)
      {
         // Enabled only in edit mode and only for libraries already part of the current project.
         if (!IsInEditMode)
         {
            return false;
         }

         return CurrentProject.Libraries.Any(o => o.Id == library.Id);
      }

      #endregion create

      #region commands

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ExecuteUpdateCommand()
      {
         // When the status refuses the update, its message and description are shown and no batch
         // or transaction is opened.
         ProjectEditabilityStatus userEditabilityStatus = GetProjectEditabilityStatus();
         if (!userEditabilityStatus.IsProjectUpdatable)
         {
            ConfirmationDialogService.Current.Show(ConfirmationType.DialogInformation, userEditabilityStatus.ErrorMessage, userEditabilityStatus.ErrorDescription);
            return;
         }

         using (WaitCursor.StartWait())
         {
            // The batch is opened before the transaction. The outermost catch discards the batch
            // for any exception, including a MissingDependencyException rethrown below because its
            // library could not be located.
            BatchChangeManagementService.Current.OpenProjectBatch(CurrentProject);
            try
            {
               ProjectLocationService.Current.BeginTransaction(CurrentProject);

               try
               {
                  try
                  {
                     // Only a failure of the import step rolls the transaction back here.
                     CorrectImportInformation();
                  }
                  catch (Exception)
                  {
                     ProjectLocationService.Current.RollbackTransaction();
                     throw;
                  }

                  // Implementation projects move on to the model selector, passing the mode, with
                  // the transaction and batch still open. Other project types commit, close the
                  // batch and close the dialog here.
                  if (ProjectType == ProjectType.Implementation)
                  {
                     NavigationService.Current.NavigateTo<ProjectModelSelectorNavigationParameters, IProjectModelSelectorViewModel>(
                        RegionNames.PrimaryWorkSpace,
                        new ProjectModelSelectorNavigationParameters(ProjectEditorMode));
                  }
                  else
                  {
                     ProjectLocationService.Current.CommitTransaction();
                     BatchChangeManagementService.Current.Close();
                     ExecuteCloseCommand();
                  }
               }
               catch (MissingDependencyException e)
               {
                  // When the library is located, the user sees the dialog and the batch is
                  // discarded without rethrowing; if the exception came from the import step, the
                  // transaction was already rolled back above it.
                  if (!HandleMissingDependencyException(e))
                  {
                     throw;
                  }

                  BatchChangeManagementService.Current.Discard();
               }
            }
            catch (Exception)
            {
               BatchChangeManagementService.Current.Discard();
               throw;
            }
         }
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool CanExecuteUpdateCommand()
      {
         // While libraries are still loading the rows are incomplete, so the update stays
         // disabled.
         if (AreLibrariesLoading)
         {
            return false;
         }

         // Group and name must not be empty by StringExtensions.IsEmpty, and a location must be
         // chosen.
         if (StringExtensions.IsEmpty(ProjectGroup) || StringExtensions.IsEmpty(ProjectName) || ProjectLocation == null)
         {
            return false;
         }

         //at least one library selected
         if (!AvailableLibraries.Any(selectableLibrary => selectableLibrary.IsChecked))
         {
            return false;
         }

         return true;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ExecuteCancelCommand()
      {
         // Cancel only closes the dialog; nothing has been written before a create or update
         // command runs.
         ExecuteCloseCommand();
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private bool CanExecuteCreateCommand()
      {
         // Same rules as CanExecuteUpdateCommand: loading finished, group, name and location set,
         // and at least one top-level row checked.
         if (AreLibrariesLoading)
         {
            return false;
         }

         if (StringExtensions.IsEmpty(ProjectGroup) || StringExtensions.IsEmpty(ProjectName) || ProjectLocation == null)
         {
            return false;
         }

         //at least one library selected
         if (!AvailableLibraries.Any(selectableLibrary => selectableLibrary.IsChecked))
         {
            return false;
         }

         return true;
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ExecuteCreateCommand()
      {
         // The guard stops a second create from starting while this one is still running.
         if (!_isCreated)
         {
            _isCreated = true;

            ProjectDco newProject = CreateProject();
            ProjectDefinition newProjectDefinition = new ProjectDefinition(newProject)
            {
               LocationDco = ProjectLocation,
            };

            // When ProjectExists reports a match, only an information dialog is shown and nothing
            // is written.
            if (!ProjectLocationService.Current.ProjectExists(newProjectDefinition))
            {
               // Imports are the checked top-level rows plus the checked localization children, as
               // LibraryDco values de-duplicated by Union. Create mode filters nothing out, so the
               // core row checked during load is included when it was found.
               List<LibraryDco> allImports = AvailableLibraries.Where(library => library.IsChecked)
                  .Select(library => library.LibraryDco)
                  .Union(AvailableLibraries
                     .SelectMany(library => library.AvailableLocalizationLibraries)
                     .Where(library => library.IsChecked)
                     .Select(library => library.LibraryDco))
                  .ToList();

               using (WaitCursor.StartWait())
               {
                  // The transaction is opened before CreateProject, and failures inside
                  // CreateProject are handled separately from the try below.
                  ProjectLocationService.Current.BeginTransaction(newProjectDefinition);
                  try
                  {
                     // CreateLibrary is evaluated inside this try, so its failures also roll back
                     // and clear the guard.
                     ProjectLocationService.Current.CreateProject(ProjectLocation, newProjectDefinition, CreateLibrary(), allImports);
                  }
                  catch (Exception)
                  {
                     ProjectLocationService.Current.RollbackTransaction();
                     _isCreated = false;
                     throw;
                  }
                  try
                  {
                     // Implementation projects are loaded and moved to the model selector without
                     // a commit here. Other projects are loaded with a region manager, committed,
                     // announced through ProjectCommittedEvent, and then taken to the project
                     // home.
                     if (ProjectType == ProjectType.Implementation)
                     {
                        try
                        {
                           ProjectChooser.ProjectLoader.LoadProject(newProject, OperatingContext);
                        }
                        catch (Exception)
                        {
                           // A load failure rolls back, still publishes ProjectCommittedEvent,
                           // clears the guard and rethrows.
                           ProjectLocationService.Current.RollbackTransaction();
                           CompositeEventBase<ProjectCommittedEvent, ProjectCommittedEventData>.PublishEvent();
                           _isCreated = false;

                           throw;
                        }

                        NavigationService.Current.NavigateTo<IProjectModelSelectorViewModel>(RegionNames.PrimaryWorkSpace);
                     }
                     else
                     {
                        try
                        {
                           // The region manager comes from ServiceFactory; the implementation
                           // branch above calls a LoadProject overload without one.
                           ProjectChooser.ProjectLoader.LoadProject(ServiceFactory.Current.Create<IRegionManager>(), newProject, OperatingContext);
                        }
                        catch (Exception)
                        {
                           ProjectLocationService.Current.RollbackTransaction();
                           CompositeEventBase<ProjectCommittedEvent, ProjectCommittedEventData>.PublishEvent();
                           _isCreated = false;

                           throw;
                        }

                        // Only this branch commits; the committed event is published after the
                        // commit.
                        ProjectLocationService.Current.CommitTransaction();

                        CompositeEventBase<ProjectCommittedEvent, ProjectCommittedEventData>.PublishEvent();

                        _isCreated = false;

                        // The project home opens after the commit and the committed event, so it
                        // sees the new project.
                        ProjectChooser.ProjectLoader.NavigateToProjectHome();
                        ExecuteCloseCommand();
                     }
                  }
                  catch (MissingDependencyException e)
                  {
                     // The guard is cleared first. If the library is located, a dialog explains
                     // the missing dependency and nothing is rethrown; otherwise the exception
                     // propagates.
                     _isCreated = false;
                     if (!HandleMissingDependencyException(e))
                     {
                        throw;
                     }
                  }
               }
            }
            else
            {
               ConfirmationDialogService.Current.Show(
                  ConfirmationType.DialogInformation,
                  "The project cannot be created.",
                  "A project with the specified group, name, and location exists.");
            }

            // Cleared on every path that returns normally, including the branch for an existing
            // project.
            _isCreated = false;
         }
      }

      #endregion commands

      #region commands implementation

      [MethodImpl(MethodImplOptions.NoInlining)]
      private void ExecuteSynchronizeCommand(SelectableLibrary library)
      {
         // SynchronizeLibraryAction runs only from the dialog callback and only for a Confirm
         // result; any other answer does nothing.
         ConfirmationDialogService.Current.Show(
            ConfirmationType.DialogQuestion,
            "Synchronize library?",
            "Are you sure you want to synchronize " + library.Name + "?",
            confirmationResult =>
            {
               if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
               {
                  SynchronizeLibraryAction(library);
               }
            });
      }

      #endregion commands implementation

      #region commands properties

      public DelegateCommand<SelectableLibrary> SynchronizeLibraryCommand
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _synchronizeLibraryCommand; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            OnPropertyChanging(nameof(SynchronizeLibraryCommand));
            if (Equals(SynchronizeLibraryCommand, value))
            {
               return;
            }

            _synchronizeLibraryCommand = value;
            OnPropertyChanged(nameof(SynchronizeLibraryCommand));
         }
      }

      public DelegateCommand<SelectableLibrary> ShowLocalizationPanelCommand
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _showLocalizationPanelCommand; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            OnPropertyChanging(nameof(ShowLocalizationPanelCommand));
            if (Equals(ShowLocalizationPanelCommand, value))
            {
               return;
            }

            _showLocalizationPanelCommand = value;
            OnPropertyChanged(nameof(ShowLocalizationPanelCommand));
         }
      }

      public DelegateCommand CloseLocalizationPanelCommand
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _closeLocalizationPanelCommand; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            // Assignment of an equal command returns early without notifications;
            // ConfigureCommands assigns each command once.
            if (Equals(_closeLocalizationPanelCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(CloseLocalizationPanelCommand));
            _closeLocalizationPanelCommand = value;
            OnPropertyChanged(nameof(CloseLocalizationPanelCommand));
         }
      }

      public DelegateCommand CreateProjectEditorCommand
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _createProjectEditorCommand; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (Equals(_createProjectEditorCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(CreateProjectEditorCommand));
            _createProjectEditorCommand = value;
            OnPropertyChanged(nameof(CreateProjectEditorCommand));
         }
      }

      public DelegateCommand CancelCommand
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _cancelCommand; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (Equals(_cancelCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(CancelCommand));
            _cancelCommand = value;
            OnPropertyChanged(nameof(CancelCommand));
         }
      }

      public DelegateCommand UpdateProjectEditorCommand
      {
         [MethodImpl(MethodImplOptions.NoInlining)]
         get { return _updateProjectEditorCommand; }
         [MethodImpl(MethodImplOptions.NoInlining)]
         set
         {
            if (Equals(_updateProjectEditorCommand, value))
            {
               return;
            }

            OnPropertyChanging(nameof(UpdateProjectEditorCommand));
            _updateProjectEditorCommand = value;
            OnPropertyChanged(nameof(UpdateProjectEditorCommand));
         }
      }

      #endregion commands properties

      #region misc

      [MethodImpl(MethodImplOptions.NoInlining)]
      private HashSet<SelectableLibrary> GetDependentLibrariesSelection(SelectableLibrary l)
      {
         // Starts a fresh visited set for each call and passes the library's own localization
         // country, so matching localized variants of its dependencies are picked up as well.
         return GetDependentLibraries(l, l.LocalizationCountry, new HashSet<SelectableLibrary>());
      }

      [MethodImpl(MethodImplOptions.NoInlining)]
      private HashSet<SelectableLibrary> GetDependentLibraries(SelectableLibrary l, String localization, HashSet<SelectableLibrary> alreadyChecked)
      {
         // Direct entries are the rows whose Id appears in this library's DependentUponLibraryIds,
         // that is, the libraries it depends upon, looked up across all rows including children.
         List<SelectableLibrary> directDependantsOfL = AllAvailableLibraries.Where(selectableLibrary => l.LibraryDco.DependentUponLibraryIds.Contains(selectableLibrary.Id)).ToList();
         foreach (SelectableLibrary directDependant in directDependantsOfL)
         {
            // The visited set both collects the result and stops cycles. A row already in it is
            // not descended into again, so if A depends on B and B on A, the call for A ends with
            // {B, A}.
            if (!alreadyChecked.Contains(directDependant))
            {
               alreadyChecked.Add(directDependant);
               GetDependentLibraries(directDependant, localization, alreadyChecked);
               // When a localization is given, localized children of the direct dependencies whose
               // country equals it are added too, except the library being examined; they are
               // added but not descended into. For example, with "X" and dependency B having
               // children B-X and B-Y, only B-X is added.
               if (localization.IsNotEmpty())
               {
                  foreach (SelectableLibrary localizedDependant in directDependantsOfL.SelectMany(dependant => dependant.AvailableLocalizationLibraries))
                  {
                     if (localizedDependant.LocalizationCountry == localization && localizedDependant != l)
                     {
                        alreadyChecked.Add(localizedDependant);
                     }
                  }
               }
            }
         }

         return alreadyChecked;
      }

      #endregion misc
   }
}

/*
 * Acts as the view model for the main application window. It tracks which project and library the
 * active workspace view belongs to, exposes navigation, sync, version-control and search commands,
 * and keeps the window title and navigation bar state in step. The injected navigation service
 * calls HandleNavigationStarting before a view change and HandleNavigationComplete after it; the
 * latter reads the first active view of the primary workspace region to refresh project, library
 * and command state. Events for builds, project loads, commits, location availability and the
 * debugger update flags such as IsNavigationTemporarilyDisabled, PendingChangesExist and
 * ErrorsExist. Closing the main window first asks whether to discard empty categories, using a
 * nested dispatcher frame, then rolls back any open project-location transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Renravel.Common.Events;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Extension;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Registration;
using MiriRa.Taxonomy;
using MiriRa.Validation;
using Renravel.UI.Common.UserControls.SearchComboBox;
using Renravel.UI.View.BuildProject;
using Renravel.UI.View.DeploymentEnvironments;
using Renravel.UI.View.InheritanceDiagram;
using Renravel.UI.View.ProjectChooser;
using Renravel.UI.View.Settings;
using Renravel.UI.View.Synchronization;
using Renravel.UI.View.UnitTest;
using Renravel.UI.View.Validation;
using Renravel.UI.View.ViewEditor;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using ProjectType = Renravel.Dal.Interface.DataCarrier.Project.ProjectType;
using ModelSettings = MiriRa.Configuration.Settings;

namespace Renravel.UI.View.Shell
{
    /// <summary>
    /// Most bindable properties follow one pattern: return early when the value is unchanged, raise
    /// PropertyChanging, store the value, then raise PropertyChanged. Bindings are therefore told
    /// only about real changes.
    /// </summary>
    public class ShellViewModel : ViewModelBase, IShellViewModel
    {
        #region DEPENDENCIES

        /// <summary>
        /// The constructor gives this service the starting and complete callbacks, and the backward
        /// and forward commands query it. Other handlers reach navigation through
        /// NavigationService.Current instead.
        /// </summary>
        private readonly INavigationService m_NavigationService;
        /// <summary>
        /// Used to read the primary workspace region's active views. It is also passed to the
        /// save-prompt helper and to the logger data provider.
        /// </summary>
        private readonly IRegionManager m_RegionManager;

        #endregion

        #region FIELDS

        /// <summary>
        /// Copied from the active view's IsNavigationEnabled in SetCurrentViewDisplay. It starts
        /// false, so navigation stays off until the first navigation completes with a view model
        /// active.
        /// </summary>
        private bool m_IsNavigationEnabled;
        private bool m_IsTransitioning;
        /// <summary>
        /// Project of the most recent active view that supplied one, set in
        /// HandleNavigationComplete. It is cleared only when a project load fails, so navigating to
        /// a view without a project keeps the previous value.
        /// </summary>
        private IProjectDefinition m_CurrentProject;

        private SaveModelPromptHelper m_ModelSavePromptHelper;

        private bool m_ViewNavigationDisplayVisible;
        /// <summary>
        /// Frame pushed by ConfirmProtocolForExit, which blocks that method until the discard
        /// prompt is answered.
        /// </summary>
        private DispatcherFrame m_DispatcherFrame;
        private bool m_NavigationBarExpanded;
        private bool m_IsLocationAvailable;
        private bool m_IsNavigationTemporarilyDisabled;
        /// <summary>
        /// Library name of the active view, or null when the active view provides no library.
        /// </summary>
        private string m_CurrentLibraryName;
        /// <summary>
        /// Name of the slide transition used for the next page change. It is set in the constructor
        /// and on each navigation start.
        /// </summary>
        private string m_Transition;
        private bool m_PendingChangesExist;
        private IList<IViewModel> m_AvailableViews;
        private DelegateCommand m_NavigateBackwardCommand;
        private DelegateCommand m_NavigateForwardCommand;
        private DelegateCommand m_NavigateToProjectChooserCommand;
        private DelegateCommand<QuickSearchResult> m_NavigateToSearchResultCommand;
        private DelegateCommand m_NavigateToSyncScreenCommand;
        private DelegateCommand m_ConnectToVersionControlCommand;
        private DelegateCommand<IViewModel> m_NavigateToViewCommand;
        private DelegateCommand<IViewModel> m_CloseViewFromNavigationCommand;
        private DelegateCommand m_NavigateToValidationScreenCommand;
        private bool m_IsLibraryHomeAvailable;
        private bool m_IsProjectUnderVersionControl;
        private bool m_ErrorsExist;

        #endregion

        #region PROPERTIES

        /// <summary>
        /// The active view's own flag, forced to false while a build runs. Example: the view allows
        /// navigation (true) and a build begins (temporarily disabled is true), so the result is
        /// false.
        /// </summary>
        public override bool IsNavigationEnabled
        {
            get { return m_IsNavigationEnabled && !IsNavigationTemporarilyDisabled; }
        }

        /// <summary>
        /// Notifies both itself and IsNavigationEnabled, because IsNavigationEnabled is derived
        /// from this value.
        /// </summary>
        public bool IsNavigationTemporarilyDisabled
        {
            get { return m_IsNavigationTemporarilyDisabled; }
            set
            {
                if (m_IsNavigationTemporarilyDisabled == value)
                {
                    return;
                }
                OnPropertyChanging("IsNavigationEnabled");
                OnPropertyChanging("IsNavigationTemporarilyDisabled");
                m_IsNavigationTemporarilyDisabled = value;
                OnPropertyChanged("IsNavigationEnabled");
                OnPropertyChanged("IsNavigationTemporarilyDisabled");
            }
        }

        /// <summary>
        /// IsCurrentLibraryNameAvailable is computed from this value, so it is notified alongside.
        /// The comparison is ordinal, so names that differ only by case count as a change.
        /// </summary>
        public string CurrentLibraryName
        {
            get { return m_CurrentLibraryName; }
            set
            {
                if (string.Equals(m_CurrentLibraryName, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("IsCurrentLibraryNameAvailable");
                OnPropertyChanging("CurrentLibraryName");
                m_CurrentLibraryName = value;
                OnPropertyChanged("IsCurrentLibraryNameAvailable");
                OnPropertyChanged("CurrentLibraryName");
            }
        }

        public string CurrentGroupName
        {
            get { return m_CurrentProject == null ? String.Empty : m_CurrentProject.Group; }
        }

        public string CurrentProjectName
        {
            get { return m_CurrentProject == null ? String.Empty : m_CurrentProject.Name; }
        }

        /// <summary>
        /// Example: product name P, group G and project X give "P- G X". If either the group or the
        /// project name is empty, only the product name is returned. It has no setter, so
        /// HandleNavigationComplete notifies it explicitly.
        /// </summary>
        public string CurrentApplicationTitle
        {
            get
            {
                var productName = ModelSettings.Current.RenravelProductName;
                var title = String.Format("{0}- {1} {2}", productName, CurrentGroupName, CurrentProjectName);
                return CurrentGroupName.IsNotEmpty() && CurrentProjectName.IsNotEmpty() ? title : productName;
            }
        }

        public bool IsImplementationProject
        {
            get { return (m_CurrentProject != null && m_CurrentProject.ProjectType == ProjectType.Implementation); }
        }

        /// <summary>
        /// Name of the current project's location, or empty when no project is known.
        /// </summary>
        public string CurrentProjectLocationName
        {
            get { return m_CurrentProject == null ? String.Empty : m_CurrentProject.LocationDco.Name; }
        }

        public string Transition
        {
            get { return m_Transition; }
            set
            {
                if (string.Equals(m_Transition, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging("Transition");
                m_Transition = value;
                OnPropertyChanged("Transition");
            }
        }

        /// <summary>
        /// Computed in ReevaluateProjectStatus. Both the sync command and the connect command use
        /// it as their can-execute.
        /// </summary>
        public bool IsProjectUnderVersionControl
        {
            get { return m_IsProjectUnderVersionControl; }
            private set
            {
                if (m_IsProjectUnderVersionControl == value)
                {
                    return;
                }
                OnPropertyChanging("IsProjectUnderVersionControl");
                m_IsProjectUnderVersionControl = value;
                OnPropertyChanged("IsProjectUnderVersionControl");
            }
        }

        /// <summary>
        /// Opening the display snapshots the distinct view models registered in the primary
        /// workspace region, taking all registered views rather than only the active ones. Closing
        /// it sets the list to null. The snapshot is not refreshed while the display stays open.
        /// </summary>
        public bool ViewNavigationDisplayVisible
        {
            get { return m_ViewNavigationDisplayVisible; }
            set
            {
                if (m_ViewNavigationDisplayVisible == value)
                {
                    return;
                }
                OnPropertyChanging("ViewNavigationDisplayVisible");
                m_ViewNavigationDisplayVisible = value;
                OnPropertyChanged("ViewNavigationDisplayVisible");
                if (m_ViewNavigationDisplayVisible)
                {
                    AvailableViews = ServiceFactory.Current.Create<IRegionManager>().Regions[RegionNames.PrimaryWorkSpace].Views.OfType<IViewModel>().Distinct().ToList();
                }
                else
                {
                    AvailableViews = null;
                }
            }
        }

        /// <summary>
        /// Set from the project location service's pending change count; true when that count is
        /// above zero.
        /// </summary>
        public bool PendingChangesExist
        {
            get
            {
                return m_PendingChangesExist;
            }
            private set
            {
                if (m_PendingChangesExist == value)
                {
                    return;
                }
                OnPropertyChanging("PendingChangesExist");
                m_PendingChangesExist = value;
                OnPropertyChanged("PendingChangesExist");
            }
        }


        /// <summary>
        /// The command properties are assigned in the constructor or in ConfigureCommands. Their
        /// equality checks only suppress redundant notifications.
        /// </summary>
        public DelegateCommand NavigateBackwardCommand
        {
            get { return m_NavigateBackwardCommand; }
            set
            {
                if (Equals(m_NavigateBackwardCommand, value))
                {
                    return;
                }
                OnPropertyChanging("NavigateBackwardCommand");
                m_NavigateBackwardCommand = value;
                OnPropertyChanged("NavigateBackwardCommand");
            }
        }

        public DelegateCommand NavigateForwardCommand
        {
            get { return m_NavigateForwardCommand; }
            set
            {
                if (Equals(m_NavigateForwardCommand, value))
                {
                    return;
                }
                OnPropertyChanging("NavigateForwardCommand");
                m_NavigateForwardCommand = value;
                OnPropertyChanged("NavigateForwardCommand");
            }
        }

        public DelegateCommand NavigateToProjectChooserCommand
        {
            get { return m_NavigateToProjectChooserCommand; }
            set
            {
                if (Equals(m_NavigateToProjectChooserCommand, value))
                {
                    return;
                }
                OnPropertyChanging("NavigateToProjectChooserCommand");
                m_NavigateToProjectChooserCommand = value;
                OnPropertyChanged("NavigateToProjectChooserCommand");
            }
        }

        public DelegateCommand<QuickSearchResult> NavigateToSearchResultCommand
        {
            get { return m_NavigateToSearchResultCommand; }
            set
            {
                OnPropertyChanging("NavigateToSearchResultCommand");
                if (Equals(m_NavigateToSearchResultCommand, value))
                {
                    return;
                }
                m_NavigateToSearchResultCommand = value;
                OnPropertyChanged("NavigateToSearchResultCommand");
            }
        }

        public DelegateCommand NavigateToSyncScreenCommand
        {
            get { return m_NavigateToSyncScreenCommand; }
            set
            {
                if (Equals(m_NavigateToSyncScreenCommand, value))
                {
                    return;
                }
                OnPropertyChanging("NavigateToSyncScreenCommand");
                m_NavigateToSyncScreenCommand = value;
                OnPropertyChanged("NavigateToSyncScreenCommand");
            }
        }

        public DelegateCommand ConnectToVersionControlCommand
        {
            get { return m_ConnectToVersionControlCommand; }
            set
            {
                if (Equals(m_ConnectToVersionControlCommand, value))
                {
                    return;
                }
                OnPropertyChanging("ConnectToVersionControlCommand");
                m_ConnectToVersionControlCommand = value;
                OnPropertyChanged("ConnectToVersionControlCommand");
            }
        }

        public DelegateCommand<IViewModel> NavigateToViewCommand
        {
            get { return m_NavigateToViewCommand; }
            set
            {
                OnPropertyChanging("NavigateToViewCommand");
                if (Equals(m_NavigateToViewCommand, value))
                {
                    return;
                }
                m_NavigateToViewCommand = value;
                OnPropertyChanged("NavigateToViewCommand");
            }
        }

        public DelegateCommand<IViewModel> CloseViewFromNavigationCommand
        {
            get { return m_CloseViewFromNavigationCommand; }
            set
            {
                OnPropertyChanging("CloseViewFromNavigationCommand");
                if (Equals(m_CloseViewFromNavigationCommand, value))
                {
                    return;
                }
                m_CloseViewFromNavigationCommand = value;
                OnPropertyChanged("CloseViewFromNavigationCommand");
            }
        }

        public DelegateCommand NavigateToValidationScreenCommand
        {
            get { return m_NavigateToValidationScreenCommand; }
            private set
            {
                if (Equals(m_NavigateToValidationScreenCommand, value))
                {
                    return;
                }
                OnPropertyChanging("NavigateToValidationScreenCommand");
                m_NavigateToValidationScreenCommand = value;
                OnPropertyChanged("NavigateToValidationScreenCommand");
            }
        }

        /// <summary>
        /// Drives the page transition animation state. When it turns false, the active view's
        /// cached rendering is dropped.
        /// </summary>
        public bool IsTransitioning
        {
            get { return m_IsTransitioning; }
            set
            {
                if (m_IsTransitioning == value)
                {
                    return;
                }
                OnPropertyChanging("IsTransitioning");
                m_IsTransitioning = value;
                OnPropertyChanged("IsTransitioning");
                
                // Clear the cache allowing text on the currently active page to render properly.
                var activeView = m_RegionManager.Regions[RegionNames.PrimaryWorkSpace].ActiveViews.FirstOrDefault() as IViewModel;
                // Clearing happens only once the transition has finished and a view model is
                // active. The cast assumes the view model's View is a UIElement.
                if (activeView != null && !m_IsTransitioning)
                {
                    ((UIElement)(object)activeView.View).CacheMode = null;
                }
            }
        }
        
        /// <summary>
        /// True only while the active view supplies a project definition. It is reset to false at
        /// the start of every navigation completion.
        /// </summary>
        public bool IsLibraryHomeAvailable
        {
            get { return m_IsLibraryHomeAvailable; }
            private set
            {
                if (m_IsLibraryHomeAvailable == value)
                {
                    return;
                }
                OnPropertyChanging("IsLibraryHomeAvailable");
                m_IsLibraryHomeAvailable = value;
                OnPropertyChanged("IsLibraryHomeAvailable");
            }
        }

        public bool IsCurrentLibraryNameAvailable
        {
            get { return CurrentLibraryName.IsNotEmpty(); }
        }

        /// <summary>
        /// Fixed to All, so the quick search offers every result type.
        /// </summary>
        public QuickSearchResultType QuickSearchResultType { get { return QuickSearchResultType.All; } }

        /// <summary>
        /// Reads the global current project rather than m_CurrentProject. Nothing here notifies it
        /// automatically; ReevaluateCanShowNavigationBar must be called when that project changes.
        /// </summary>
        public bool CanShowNavigationBar
        {
            get { return ProjectDefinition.Current != null; }
        }

        /// <summary>
        /// Expanding the bar first starts a background validation pass, so the error indicator is
        /// refreshed each time the bar opens. Collapsing it does no extra work.
        /// </summary>
        public bool NavigationBarExpanded
        {
            get { return m_NavigationBarExpanded; }
            set
            {
                if (m_NavigationBarExpanded == value)
                {
                    return;
                }
                if (value)
                {
                    ReevaluateErrorStatus();
                }
                OnPropertyChanging("NavigationBarExpanded");
                m_NavigationBarExpanded = value;
                OnPropertyChanged("NavigationBarExpanded");
            }
        }

        /// <summary>
        /// Bound to whether the project location is reachable; updated by
        /// HandleLocationAvailabilityChangeEvent.
        /// </summary>
        public bool IsLocationAvailable
        {
            get { return m_IsLocationAvailable; }
            set
            {
                if (m_IsLocationAvailable == value)
                {
                    return;
                }
                OnPropertyChanging("IsLocationAvailable");
                m_IsLocationAvailable = value;
                OnPropertyChanged("IsLocationAvailable");
            }
        }

        /// <summary>
        /// Snapshot of open views shown while the view navigation display is open; null otherwise.
        /// </summary>
        public IList<IViewModel> AvailableViews
        {
            get { return m_AvailableViews; }
            set
            {
                OnPropertyChanging("AvailableViews");
                if (Equals(m_AvailableViews, value))
                {
                    return;
                }
                m_AvailableViews = value;
                OnPropertyChanged("AvailableViews");
            }
        }

        /// <summary>
        /// Set on the UI thread by ReevaluateErrorStatus after background validation finds any
        /// error or warning.
        /// </summary>
        public bool ErrorsExist { get { return m_ErrorsExist; } private set { if (m_ErrorsExist == value) { return; } OnPropertyChanging("ErrorsExist"); m_ErrorsExist = value; OnPropertyChanged("ErrorsExist"); } }

        #endregion

        #region PROPERTY HELPERS

        /// <summary>
        /// Created on first use, so the helper is built only if a save-guarded action runs. It
        /// shares the shell's region manager.
        /// </summary>
        private SaveModelPromptHelper ModelSavePromptHelper
        {
            get { return m_ModelSavePromptHelper ?? (m_ModelSavePromptHelper = new SaveModelPromptHelper(m_RegionManager)); }
        }

        #endregion

        #region CONSTRUCTOR

        /// <summary>
        /// Wires the navigation callbacks, creates the backward, forward, sync and connect
        /// commands, and subscribes to application events. The main window must already exist,
        /// because its Closing event is hooked here.
        /// </summary>
        public ShellViewModel(IShellView view, IRegionManager regionManager, INavigationService navigationService) : base(view)
        {
            m_RegionManager = regionManager;
            m_NavigationService = navigationService;
            // These callbacks bracket every navigation. The starting callback shows the wait
            // cursor and picks a transition; the complete callback refreshes shell state and ends
            // the wait.
            m_NavigationService.NavigationStartingCommand = new DelegateCommand<NavigationDirection?>(HandleNavigationStarting);
            m_NavigationService.NavigationCompleteCommand = new DelegateCommand(HandleNavigationComplete);

            // Initial transition, used until the first navigation start replaces it.
            Transition = "SlideRightTransition";
            NavigateBackwardCommand = new DelegateCommand(NavigateBackward, CanNavigateBackward);
            NavigateForwardCommand = new DelegateCommand(NavigateForward, CanNavigateForward);

            // The backing field already defaults to false, so this setter returns early and does
            // not trigger validation.
            NavigationBarExpanded = false;

            NavigateToSyncScreenCommand = new DelegateCommand(ExecuteNavigateToSyncScreenCommand, CanExecuteNavigateToSyncScreenCommand);
            ConnectToVersionControlCommand = new DelegateCommand(ConnectToVersionControl, CanConnectToVersionControl);

            // Registers Ctrl+W on the gesture collection of the application-wide Close command,
            // which is shared by every window.
            ApplicationCommands.Close.InputGestures.Add(new KeyGesture(Key.W, ModifierKeys.Control));
            // Routes the standard browse back and forward routed commands, and any gestures bound
            // to them, to this view model's commands. Their enablement therefore follows the
            // navigation service's history.
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseBack, (o, s) => { NavigateBackwardCommand.Execute(); }, (o, s) => { s.CanExecute = NavigateBackwardCommand.CanExecute(); }));
            CommandBindings.Add(new CommandBinding(NavigationCommands.BrowseForward, (o, s) => { NavigateForwardCommand.Execute(); }, (o, s) => { s.CanExecute = NavigateForwardCommand.CanExecute(); }));

            // The location is treated as available until an availability event says otherwise.
            IsLocationAvailable = true;
            // Build events toggle the temporary navigation lock. Commits and version-control
            // events refresh pending changes, and navigation requests can open the sync screen.
            LocationAvailabilityChangeEvent.SubscribeUsing(HandleLocationAvailabilityChangeEvent);
            BuildBeginEvent.SubscribeUsing(HandleBuildBeginEvent);
            BuildEndEvent.SubscribeUsing(HandleBuildEndEvent);
            NavigationRequestEvent.SubscribeUsing(HandleNavigationRequest);
            LibraryVersionControlEvent.SubscribeUsing(HandleLibraryVersionControlEvent);
            ProjectCommittedEvent.SubscribeUsing(HandleProjectCommittedEvent);
            
            // If the user declines to discard empty categories, the close is cancelled. Otherwise
            // any open transaction on the project location is rolled back under a wait cursor
            // before the window closes.
            Application.Current.MainWindow.Closing += (o, s) =>
                 {
                     if (!ConfirmProtocolForExit())
                     {
                         s.Cancel = true;
                         return;
                     }
                     using (var v = WaitCursor.StartWait())
                     {
                         ProjectLocationService.Current.TryRollbackTransaction();
                     }
                 };

            // Runs on a background task, so the logger data provider may not be set yet when the
            // constructor returns.
            BackgroundTaskUtil.ExecuteAsync(() => { ExceptionLogger.LoggerDataProvider = new UiLoggerDataProvider(m_RegionManager); });
        }

        #endregion

        #region HANDLEORS

        /// <summary>
        /// Toggles the project pane's expansion. HandleProjectLoadedEvent also calls it after a
        /// load that was not implicit.
        /// </summary>
        public void ExecuteProjectClickCommand()
        {
            var projectViewModel = ProjectPaneViewModel.Current;
            projectViewModel.ToggleExpansion();
        }

        public void ExecuteNavigateBuildCommand()
        {
            NavigationService.Current.NavigateTo<BuildProjectNavigationParameters, IBuildProjectViewModel>(RegionNames.PrimaryWorkSpace, new BuildProjectNavigationParameters());
        }

        /// <summary>
        /// The home command goes through the same registration check as the project chooser
        /// command.
        /// </summary>
        public void ExecuteNavigateHomeCommand()
        {
            NavigateToProjectChooser();
        }

        public void ExecuteNavigateToEntityInheritanceDiagramCommand()
        {
            var navigationParameters = new InheritanceDiagramNavigationParameters(ModelType.Entity);
            NavigationService.Current.NavigateTo<InheritanceDiagramNavigationParameters, IInheritanceDiagramViewModel>(RegionNames.PrimaryWorkSpace, navigationParameters);
        }

        /// <summary>
        /// Settings opens in the dialog region, leaving the current workspace view in place.
        /// </summary>
        public void ExecuteNavigateToSettingsCommand()
        {
            NavigationService.Current.NavigateTo<ISettingsViewModel>(RegionNames.DialogRegion);
        }

        public void ExecuteNavigateToEnvironmentsCommand()
        {
            NavigationService.Current.NavigateTo<IEnvironmentListEditorViewModel>(RegionNames.PrimaryWorkSpace);
        }

        /// <summary>
        /// Called when the global current project changes, because CanShowNavigationBar has no
        /// backing field whose setter could notify.
        /// </summary>
        public void ReevaluateCanShowNavigationBar()
        {
            OnPropertyChanged("CanShowNavigationBar");
        }

        /// <summary>
        /// Opens the validation screen in the workspace and sets its filter to the Warning severity
        /// through the view model initializer.
        /// </summary>
        public void ExecuteNavigateValidationCommand()
        {
            NavigationService.Current.NavigateTo<IValidationViewModel>(RegionNames.PrimaryWorkSpace, model => model.SetFilterOption(ValidationSeverity.Warning));
        }

        public void ExecuteNavigateUnitTestCommand()
        {
            NavigationService.Current.NavigateTo<IUnitTestViewModel>(RegionNames.PrimaryWorkSpace);
        }

        /// <summary>
        /// Navigation runs only through the save helper, which first asks for unsaved items to be
        /// saved. The sync screen opens in the dialog region.
        /// </summary>
        public void ExecuteNavigateToSyncScreenCommand()
        {
            ModelSavePromptHelper.TryPerformAction("All changes must be saved before syncing.  Save the following items to continue.", () => NavigationService.Current.NavigateTo<ISynchronizationViewModel>(RegionNames.DialogRegion));
        }


        #endregion

        #region METHODS

        /// <summary>
        /// Closing is routed through the same save prompt. Once the window starts closing, the
        /// Closing handler from the constructor runs the empty-category check.
        /// </summary>
        protected override void ExecuteCloseCommand()
        {
            ModelSavePromptHelper.TryPerformAction("All changes must be saved before closing.  Save the following items to continue.", () => Application.Current.MainWindow.Close());
        }

        /// <summary>
        /// The search command's can-execute rejects a null result. Its execute casts the result
        /// payload to IModelDefinition, so search results passed here must carry model definitions.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            NavigateToSearchResultCommand = new DelegateCommand<QuickSearchResult>(r => ModelNavigationService.Current.Navigate((IModelDefinition)r.Result, OperatingContext), searchResult => searchResult != null);
            NavigateToViewCommand = new DelegateCommand<IViewModel>(model =>
            {
                NavigationService.Current.NavigateTo(model);
                ViewNavigationDisplayVisible = false;
            });
            // Hides the display during the close and shows it again afterwards. Showing it again
            // takes a fresh snapshot of AvailableViews, so the list reflects the close.
            CloseViewFromNavigationCommand = new DelegateCommand<IViewModel>(model =>
            {
                ViewNavigationDisplayVisible = false;
                // If we are closing an unsaved View, we need to navigate to it before we can close it.
                var viewEditorModel = model as ViewEditorViewModel;
                if (viewEditorModel != null && viewEditorModel.IsDirty)
                {
                    NavigationService.Current.NavigateTo(viewEditorModel);
                }
                model.CloseCommand.Execute();
                ViewNavigationDisplayVisible = true;
            });
            // The can-execute follows IsNavigationEnabled, which is why the build handlers and
            // SetCurrentViewDisplay raise its CanExecuteChanged.
            NavigateToProjectChooserCommand = new DelegateCommand(NavigateToProjectChooser, () => IsNavigationEnabled);
            NavigateToValidationScreenCommand = new DelegateCommand(ExecuteNavigateValidationCommand);

        }

        /// <summary>
        /// Each subscription is paired with its unsubscribe through AutoCleanupAction. The debugger
        /// handlers run on the UI thread because they show dialogs and touch the window.
        /// </summary>
        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            AutoCleanupAction(() => ProjectLoadedEvent.SubscribeUsing(HandleProjectLoadedEvent), ProjectLoadedEvent.UnsubscribeFrom);
            AutoCleanupAction(() => DebuggerBreakpointHitEvent.SubscribeUsing(HandleDebuggerBreakpointHitEvent, ThreadOption.UIThread), DebuggerBreakpointHitEvent.UnsubscribeFrom);
            AutoCleanupAction(() => DebuggerChecksumMismatchEvent.SubscribeUsing(HandleDebuggerChecksumMismatchEvent, ThreadOption.UIThread), DebuggerChecksumMismatchEvent.UnsubscribeFrom);
        }

        #endregion

        #region HELPERS

        private bool CanConnectToVersionControl()
        {
            return IsProjectUnderVersionControl;
        }

        /// <summary>
        /// Asks the location service for the version-control connection status of m_CurrentProject.
        /// </summary>
        private void ConnectToVersionControl()
        {
            ProjectLocationService.Current.GetVersionControlConnectionStatus(m_CurrentProject);
        }

        /// <summary>
        /// Uses the global current project, not m_CurrentProject. A project counts as under version
        /// control only when its location has a non-null location object of the type checked here.
        /// The connect command is re-queried afterwards because its can-execute reads this flag.
        /// </summary>
        private void ReevaluateProjectStatus()
        {
            var project = ProjectDefinition.Current;
            if (project != null)
            {
                IsProjectUnderVersionControl = project.LocationDco != null && project.LocationDco.LocationType == LocationType.TeamFoundationServer;
            }
            else
            {
                IsProjectUnderVersionControl = false;
            }
            ConnectToVersionControlCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// An unlicensed registration gets a message and no navigation. Otherwise the chooser opens
        /// only when the status includes the Unlimited flag and the chooser is not already the
        /// active workspace view. Example: with Unlimited set and an editor active, it navigates;
        /// with the chooser already active, nothing happens.
        /// </summary>
        private void NavigateToProjectChooser()
        {
            var registrationResult = RegistrationVerificationService.Current.CheckIsVerifyRegistration();
            if (registrationResult.Status == RegistrationStatus.Unlicensed)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Unable to launch Renravel Studio at this time.", "Renravel Studio blocked.");
                return;
            }
            // Bit test: true when the Unlimited bit is set in the status, whatever other flags
            // accompany it.
            var unlimitedRegistration = (registrationResult.Status & RegistrationStatus.Unlimited) == RegistrationStatus.Unlimited;
            var foundProjectChooserView = (m_RegionManager.Regions[RegionNames.PrimaryWorkSpace].ActiveViews.FirstOrDefault() is ProjectChooserView);
            if (unlimitedRegistration && !foundProjectChooserView)
            {
                NavigationService.Current.NavigateTo<IProjectChooserViewModel>(RegionNames.PrimaryWorkSpace);
            }
        }

        /// <summary>
        /// Copies the active view's navigation permission, then re-queries the three navigation
        /// commands. If no view model is active, the previous permission stays in place.
        /// </summary>
        private void SetCurrentViewDisplay()
        {
            var currentView = m_RegionManager.Regions[RegionNames.PrimaryWorkSpace].ActiveViews.FirstOrDefault() as IViewModel;
            if (currentView != null)
            {
                m_IsNavigationEnabled = currentView.IsNavigationEnabled;
                OnPropertyChanged("IsNavigationEnabled");
            }
            NavigateBackwardCommand.RaiseCanExecuteChanged();
            NavigateForwardCommand.RaiseCanExecuteChanged();
            NavigateToProjectChooserCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs validation on a background task and sends only the resulting bool back through the
        /// dispatcher, where ErrorsExist raises its notifications. Any result flagged Error or
        /// Warning counts, and Any stops at the first match.
        /// </summary>
        private void ReevaluateErrorStatus()
        {
            BackgroundTaskUtil.ExecuteAsync(
                () =>
                {
                    var validationService = new ValidationService();
                    var results = validationService.Validate(OperatingContext).Where(validationResult => validationResult.Severity.HasFlag(ValidationSeverity.Error) || validationResult.Severity.HasFlag(ValidationSeverity.Warning));
                    var errorsExist = results.Any();
                    Dispatcher.ExecAction(() => { ErrorsExist = errorsExist; });
                });
        }

        /// <summary>
        /// A missing project means no pending changes. Otherwise the location service counts
        /// changes for m_CurrentProject, with false passed through as its second argument.
        /// </summary>
        private void SetPendingChangesExist()
        {
            if (m_CurrentProject != null)
            {
                PendingChangesExist = ProjectLocationService.Current.GetPendingChangeCount(m_CurrentProject, false) > 0;
            }
            else
            {
                PendingChangesExist = false;
            }
        }

        private bool CanExecuteNavigateToSyncScreenCommand()
        {
            return IsProjectUnderVersionControl;
        }
        
        /// <summary>
        /// Starts the wait cursor that HandleNavigationComplete ends. If anything here throws, the
        /// wait is ended before rethrowing so the cursor is not left busy. A null direction is
        /// treated as Default; Default and Backward use the left slide and Forward uses the right
        /// slide.
        /// </summary>
        private void HandleNavigationStarting(NavigationDirection? direction)
        {
            try
            {
                WaitCursor.StartWait();
                NavigationBarExpanded = false;

                if (!direction.HasValue)
                {
                    direction = NavigationDirection.Default;
                }

                if (direction.HasValue)
                {
                    switch (direction.GetValueOrDefault())
                    {
                        case NavigationDirection.Default:
                            Transition = "SlideLeftTransition";
                            break;
                        case NavigationDirection.Backward:
                            Transition = "SlideLeftTransition";
                            break;
                        case NavigationDirection.Forward:
                            Transition = "SlideRightTransition";
                            break;
                    }
                }
            }
            catch (Exception)
            {
                // error encountered, stop our startwait
                WaitCursor.EndWait();
                throw;
            }
        }

        /// <summary>
        /// Runs after the view change. It refreshes the navigation permission, clears the library
        /// state, then fills it again from the new active view. A view without a project clears the
        /// library name and home link but keeps m_CurrentProject.
        /// </summary>
        private void HandleNavigationComplete()
        {
            try
            {
                SetCurrentViewDisplay();
                var currentView = m_RegionManager.Regions[RegionNames.PrimaryWorkSpace].ActiveViews.FirstOrDefault();
                IsLibraryHomeAvailable = false;
                CurrentLibraryName = null;
                var projectView = currentView as IProjectProviderViewModel;
                if (projectView != null && projectView.ProjectDefinition != null)
                {
                    m_CurrentProject = projectView.ProjectDefinition;
                    IsLibraryHomeAvailable = true;
                    var libraryView = projectView as ILibraryProviderViewModel;
                    if (libraryView != null && libraryView.LibraryDefinition != null)
                    {
                        CurrentLibraryName = libraryView.LibraryDefinition.Name;
                    }
                }
                ReevaluateProjectStatus();
                // Re-queried after ReevaluateProjectStatus because its can-execute reads the flag
                // that was just recomputed.
                NavigateToSyncScreenCommand.RaiseCanExecuteChanged();

                // These properties are derived from m_CurrentProject and have no setters, so they
                // are notified explicitly.
                OnPropertyChanged("CurrentProjectName");
                OnPropertyChanged("CurrentProjectLocationName");
                OnPropertyChanged("CurrentGroupName");
                OnPropertyChanged("IsImplementationProject");
                OnPropertyChanged("CurrentApplicationTitle");
            }
            finally
            {
                // The final view is fully loaded, stop our startwait
                WaitCursor.EndWait();
            }
        }

        private void HandleProjectCommittedEvent(ProjectCommittedEventData o)
        {
            SetPendingChangesExist();
        }

        private void HandleDebuggerChecksumMismatchEvent(DebuggerChecksumMismatchEventData obj)
        {
            ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Project Change Detected", "The contents of your project do not appear to match the running version. You may experience unexpected behavior while debugging. Rebuild your project to ensure debugging accuracy.");
        }

        /// <summary>
        /// Only synchronization requests are handled; other destination types are ignored.
        /// </summary>
        private void HandleNavigationRequest(NavigationRequestEventData obj)
        {
            switch (obj.DestinationType)
            {
                case DestinationType.Synchronization:
                    ExecuteNavigateToSyncScreenCommand();
                    break;
            }
        }

        /// <summary>
        /// Maximizes and activates the shell window. It then opens the breakpoint's process only if
        /// no active editor already has that process definition's Id.
        /// </summary>
        private void HandleDebuggerBreakpointHitEvent(DebuggerBreakpointHitEventData obj)
        {
            // Bring Studio to foreground
            var window = View as Window;
            window.WindowState = WindowState.Maximized;
            window.Activate();

            // Navigate to the affected process if it is not already open.
            if (!ServiceFactory.Current.Create<IRegionManager>()
                .Regions[RegionNames.PrimaryWorkSpace]
                .ActiveViews
                .OfType<EditorViewModelBase>()
                .Any(v => v.Id == obj.Breakpoint.ProcessNode.DiagramContext.ProcessDefinition.Id))
            {
                ModelNavigationService.Current.Navigate(obj.Breakpoint.ProcessNode.DiagramContext.ProcessDefinition, OperatingContext);
            }
        }

        /// <summary>
        /// Collapses the bar and locks navigation for the duration of the build;
        /// HandleBuildEndEvent releases the lock.
        /// </summary>
        private void HandleBuildBeginEvent(BuildEventData buildEventData)
        {
            NavigationBarExpanded = false;
            IsNavigationTemporarilyDisabled = true;
            OnPropertyChanged("IsNavigationEnabled");
            // Build events arrive on the build's background thread, so the re-query is queued to
            // the UI thread.
            Dispatcher.QueueAction(NavigateToProjectChooserCommand.RaiseCanExecuteChanged);
        }

        private void HandleBuildEndEvent(BuildEventData buildEventData)
        {
            // Releases the lock set at build start, so IsNavigationEnabled again follows the
            // active view.
            IsNavigationTemporarilyDisabled = false;
            OnPropertyChanged("IsNavigationEnabled");
            Dispatcher.QueueAction(NavigateToProjectChooserCommand.RaiseCanExecuteChanged);
        }

        /// <summary>
        /// Returns true when there are no orphaned category tags or the user confirms the discard.
        /// A No answer returns false, which cancels the window close. The nested DispatcherFrame
        /// keeps messages flowing while this method waits for the dialog callback to set Continue
        /// to false.
        /// </summary>
        private bool ConfirmProtocolForExit()
        {
            var discard = true;
            if (TagAggregationService.Current.FindOrphanedTags(TagType.Category, OperatingContext).Any())
            {
                m_DispatcherFrame = new DispatcherFrame(true);
                ConfirmationDialogService.Current.Show(ConfirmationType.YesNo, "Discard empty categories?", "One or more categories are empty and will be discarded.", confirmationResult =>
                {
                    discard = confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm;
                    m_DispatcherFrame.Continue = false;
                });
                Dispatcher.PushFrame(m_DispatcherFrame);
            }
            return discard;
        }

        private void HandleLocationAvailabilityChangeEvent(LocationAvailabilityChangeEventData o)
        {
            // Online and VersionControlMissing both count as available; any other availability
            // value marks the location unavailable.
            IsLocationAvailable = o.Availability == LocationAvailability.Online || o.Availability == LocationAvailability.VersionControlMissing;
        }
        
        /// <summary>
        /// On success, validation is rerun and, for a load that was not implicit, the project pane
        /// is toggled. On failure, the user is sent back to the chooser and the cached project is
        /// cleared. Pending changes are recomputed either way, so a failed load leaves the flag
        /// false.
        /// </summary>
        private void HandleProjectLoadedEvent(ProjectLoadedEventData o)
        {
            if (o.Status == ProjectOpenedStatus.Success)
            {
                ReevaluateErrorStatus();
                if (!o.IsImplicit)
                {
                    ExecuteProjectClickCommand();
                }
            }
            else
            {
                NavigateToProjectChooser();
                m_CurrentProject = null;
            }
            SetPendingChangesExist();
        }

        /// <summary>
        /// A version-control event may change pending changes, so the count is taken again.
        /// </summary>
        private void HandleLibraryVersionControlEvent(LibraryVersionControlEventData versionControlEventData)
        {
            SetPendingChangesExist();
        }
        
        /// <summary>
        /// Delegates directly to the injected service. SetCurrentViewDisplay re-queries the
        /// command's can-execute after each navigation.
        /// </summary>
        private void NavigateBackward()
        {
            m_NavigationService.NavigateBackward();
        }

        private bool CanNavigateBackward()
        {
            return m_NavigationService.IsBackwardNavigationAllowed();
        }

        private void NavigateForward()
        {
            m_NavigationService.NavigateForward();
        }

        /// <summary>
        /// Forward availability is a property on the service, while backward availability is a
        /// method call.
        /// </summary>
        private bool CanNavigateForward()
        {
            return m_NavigationService.IsForwardNavigationAllowed;
        }

        #endregion
    }
}

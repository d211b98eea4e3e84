using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using Renravel.Common.Configuration;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Debugging;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.Taxonomy;
using Renravel.UI.View.BuildProject;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;

namespace Renravel.UI.View.UnitTest
{
    /// <summary>
    /// Represents the view model for the Unit Test task.
    /// </summary>
    public class UnitTestViewModel : ViewModelBase, IUnitTestViewModel, IProjectProviderViewModel
    {
        #region Fields
        /// <summary>
        /// The service used to provide access to entity definitions.
        /// </summary>
        private readonly IEntityDefinitionService _entityDefinitionService;

        /// <summary>
        /// The service used for processing processes.
        /// </summary>
        private readonly IProcessDefinitionExecutionService _executionService;

        /// <summary>
        /// The service used to provide access to process definitions.
        /// </summary>
        private readonly IProcessDefinitionService _processDefinitionService;

        /// <summary>
        /// The application settings.
        /// </summary>
        private readonly ISettings _settings;

        /// <summary>
        /// A value indicating whether a process is currently executing.
        /// </summary>
        private bool _isExecutingProcess;

        /// <summary>
        /// The categories that contain test cases of the implementation library.
        /// </summary>
        private ObservableCollection<Tag> _categories;

        /// <summary>
        /// The currently selected category.
        /// </summary>
        private Tag _category;

        /// <summary>
        /// A value indicating whether the initial unit test has run since the editor was opened.
        /// </summary>
        private bool _initialTestComplete;

        /// <summary>
        /// All available libraries.
        /// </summary>
        private ObservableCollection<ILibraryDefinition> _libraries;

        /// <summary>
        /// The currently selected library.
        /// </summary>
        private ILibraryDefinition _library;

        /// <summary>
        /// The last process result obtained.
        /// </summary>
        private XmlDocument _processResultDoc;

        /// <summary>
        /// The result of the last process execution.
        /// </summary>
        private ProcessExecutionResult _processResult;

        /// <summary>
        /// Command to execute test processes for the active test case.
        /// </summary>
        private DelegateCommand _processTestCommand;

        /// <summary>
        /// The name of the current test process.
        /// </summary>
        private string _processTestName;

        /// <summary>
        /// A value indicating whether result data is available.
        /// </summary>
        private bool _isResultAvailable;

        /// <summary>
        /// The currently selected tab item of the tab control.
        /// </summary>
        private ModelEditorTabItem _selectedTabItem;

        /// <summary>
        /// The process definition for the test case that is being executed.
        /// </summary>
        private IProcessDefinition _testCaseProcessDefinition;

        /// <summary>
        /// The entity definition that is being tested.
        /// </summary>
        private IEntityDefinition _testCaseDefinition;

        /// <summary>
        /// The test results.
        /// </summary>
        private IEnumerable<UnitTestResult> _testResults;

        /// <summary>
        /// The test validation results.
        /// </summary>
        private IEnumerable<UnitTestValidationResult> _testValidationResult;
        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="UnitTestViewModel" /> class.
        /// </summary>
        /// <param name="view">The IUnitTestView to associate with this ViewModel.</param>
        /// <param name="processDefinitionExecutionService">The process definition execution service.</param>
        /// <param name="settings">The settings.</param>
        /// <param name="processDefinitionService">The process definition service.</param>
        /// <param name="entityDefinitionService">The entity definition service.</param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters are checked by container.")]
        [SuppressMessage("GX.Design", "GX007:Parameter should have valid value.", Justification = "Parameters are checked by container.")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", Justification = "Parameters are checked by container.")]
        public UnitTestViewModel(IUnitTestView view, IProcessDefinitionExecutionService processDefinitionExecutionService, ISettings settings, IProcessDefinitionService processDefinitionService, IEntityDefinitionService entityDefinitionService) : base(view)
        {
            _executionService = processDefinitionExecutionService;
            _settings = settings;
            _processDefinitionService = processDefinitionService;
            _entityDefinitionService = entityDefinitionService;
            _testValidationResult = new ObservableCollection<UnitTestValidationResult>();
            _testResults = new ObservableCollection<UnitTestResult>();
        }

        #region Properties

        /// <inheritdoc/>
        public override string Title => "Unit Test";

        /// <summary>
        /// Gets the project definition.
        /// </summary>
        /// <value>The project definition.</value>
        public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

        /// <summary>
        /// Gets or sets the test process command.
        /// </summary>
        /// <value>The test process command.</value>
        public DelegateCommand ExecuteProcessCommand
        {
            get => _processTestCommand;

            set
            {
                if (Equals(_processTestCommand, value))
                {
                    return;
                }

                OnPropertyChanging("ExecuteProcessCommand");
                _processTestCommand = value;
                OnPropertyChanged("ExecuteProcessCommand");
            }
        }

        /// <summary>
        /// Gets the available libraries.
        /// </summary>
        /// <value>The available libraries.</value>
        public ObservableCollection<ILibraryDefinition> Libraries
        {
            get
            {
                // Filled lazily on first access and refilled while empty, so a project with no
                // test libraries queries the library service on every read.
                if (_libraries.IsNullOrEmpty())
                {
                    InitializeLibraries();
                }

                return _libraries;
            }
        }

        /// <summary>
        /// Gets or sets the selected library.
        /// </summary>
        /// <value>The libraries.</value>
        public ILibraryDefinition Library
        {
            get => _library;

            set
            {
                if (Equals(_library, value))
                {
                    return;
                }

                // TestCases depends on the selected library, so its change notification is raised
                // together with Library's.
                OnPropertyChanging("TestCases");
                OnPropertyChanging("Library");
                _library = value;
                OnPropertyChanged("TestCases");
                OnPropertyChanged("Library");
                ExecuteProcessCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets the filtered test cases.
        /// </summary>
        /// <value>The entity definitions.</value>
        public ObservableCollection<IEntityDefinition> TestCases
        {
            get
            {
                // Database projects filter test cases by library and application projects by
                // category of the implementation library; any other combination, or no selection,
                // gives an empty list. A new collection is built on each read.
                if (ProjectType == ProjectType.Database && _library != null)
                {
                    return LibraryDefinitionService.Current.RetrieveTestCaseDefinitions(_library).ToObservable();
                }

                if (ProjectType == ProjectType.Application && _category != null)
                {
                    return LibraryDefinitionService.Current.RetrieveTestCaseDefinitions(ProjectDefinition.ImplementationLibrary).Where(test => test.Category.Equals(_category)).ToObservable();
                }

                return new ObservableCollection<IEntityDefinition>();
            }
        }

        /// <summary>
        /// Gets or sets the selected test case.
        /// </summary>
        /// <value>The test case.</value>
        public IEntityDefinition TestCase
        {
            get => _testCaseDefinition;

            set
            {
                if (Equals(_testCaseDefinition, value))
                {
                    return;
                }

                // TestProcesses is derived from the selected test case and is refreshed with it.
                OnPropertyChanging("TestProcesses");
                OnPropertyChanging("TestCase");
                _testCaseDefinition = value;
                OnPropertyChanged("TestProcesses");
                OnPropertyChanged("TestCase");
                ExecuteProcessCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets the test processes for the currently selected test case.
        /// </summary>
        /// <value>The test processes.</value>
        public ObservableCollection<IProcessDefinition> TestProcesses
        {
            get
            {
                if (_testCaseDefinition != null)
                {
                    // Only unit test processes are listed, ordered by the name of the process
                    // property, not of the process definition.
                    return _testCaseDefinition.ProcessProperties.Where(property => property.ProcessDefinition.IsUnitTest).OrderBy(property => property.Name).Select(property => property.ProcessDefinition).ToObservable();
                }

                return new ObservableCollection<IProcessDefinition>();
            }
        }

        /// <summary>
        /// Gets or sets the selected test process definition.
        /// </summary>
        /// <value>The test process definition.</value>
        public IProcessDefinition TestProcessDefinition
        {
            get => _testCaseProcessDefinition;

            set
            {
                if (Equals(_testCaseProcessDefinition, value))
                {
                    return;
                }

                OnPropertyChanging("TestProcessDefinition");
                _testCaseProcessDefinition = value;
                OnPropertyChanged("TestProcessDefinition");
                ExecuteProcessCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets the active test process name.
        /// </summary>
        /// <value>The test process name.</value>
        public string ActiveTestProcessName
        {
            get => _processTestName;

            set
            {
                if (string.Equals(_processTestName, value, StringComparison.Ordinal))
                {
                    return;
                }

                OnPropertyChanging("ActiveTestProcessName");
                _processTestName = value;
                OnPropertyChanged("ActiveTestProcessName");
            }
        }

        /// <summary>
        /// Gets the process result.
        /// </summary>
        /// <value>The process result.</value>
        public ProcessExecutionResult ProcessResult
        {
            get => _processResult;

            private set
            {
                if (Equals(_processResult, value))
                {
                    return;
                }

                OnPropertyChanging("ProcessResult");
                _processResult = value;
                OnPropertyChanged("ProcessResult");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a process is currently being executed.
        /// </summary>
        /// <value><c>true</c> if a process is currently being executed; otherwise, <c>false</c>.</value>
        public bool IsExecutingProcess
        {
            get => _isExecutingProcess;

            set
            {
                if (_isExecutingProcess == value)
                {
                    return;
                }

                OnPropertyChanging("IsExecutingProcess");
                _isExecutingProcess = value;
                OnPropertyChanged("IsExecutingProcess");
                // Both the run command and Close depend on this flag, so both re-query their
                // availability.
                ExecuteProcessCommand.RaiseCanExecuteChanged();
                CloseCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether is result data is available.
        /// </summary>
        /// <value><c>true</c> if a result is available; otherwise, <c>false</c>.</value>
        public bool IsResultAvailable
        {
            get => _isResultAvailable;

            set
            {
                if (_isResultAvailable == value)
                {
                    return;
                }

                OnPropertyChanging("IsResultAvailable");
                _isResultAvailable = value;
                OnPropertyChanged("IsResultAvailable");
            }
        }

        /// <summary>
        /// Gets the categories that contain test cases of the implementation library.
        /// </summary>
        /// <value>The categories.</value>
        public ObservableCollection<Tag> Categories
        {
            get
            {
                // Lazily filled like Libraries; with no matching categories the lookup runs again
                // on each read.
                if (_categories.IsNullOrEmpty())
                {
                    InitializeCategories();
                }

                return _categories;
            }
        }

        /// <summary>
        /// Gets or sets the category to filter test cases. This is selected by the user.
        /// </summary>
        /// <value>The category.</value>
        public Tag Category
        {
            get => _category;

            set
            {
                if (Equals(_category, value))
                {
                    return;
                }

                // Category drives the application project test case filter, so TestCases is
                // refreshed too.
                OnPropertyChanging("TestCases");
                OnPropertyChanging("Category");
                _category = value;
                OnPropertyChanged("TestCases");
                OnPropertyChanged("Category");
                ExecuteProcessCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets the project type.
        /// </summary>
        /// <value>The project type.</value>
        public ProjectType ProjectType => ProjectDefinition.ProjectType;

        /// <summary>
        /// Gets or sets the selected tab item.
        /// </summary>
        /// <value>The selected tab item.</value>
        public ModelEditorTabItem SelectedTabItem
        {
            get => _selectedTabItem;

            set
            {
                if (Equals(_selectedTabItem, value))
                {
                    return;
                }

                OnPropertyChanging("SelectedTabItem");
                _selectedTabItem = value;
                OnPropertyChanged("SelectedTabItem");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the initial test case has been completed.
        /// </summary>
        /// <value><c>true</c> if the initial test case has been completed; otherwise, <c>false</c>.</value>
        public bool InitialTestComplete
        {
            get => _initialTestComplete;

            private set
            {
                if (_initialTestComplete == value)
                {
                    return;
                }

                OnPropertyChanging("InitialTestComplete");
                _initialTestComplete = value;
                OnPropertyChanged("InitialTestComplete");
            }
        }
        #endregion Properties

        #region Methods

        /// <summary>
        /// Handles the unit test tab control on selection changed.
        /// </summary>
        /// <param name="selectedEntityEditorTabItem">The selected entity editor tab item.</param>
        [SuppressMessage("GX.Compliance", "GX0014:Domain Layer Compliance", Justification = "Code guidelines.")]
        public void HandleUnitTestTabControlOnSelectionChanged(ModelEditorTabItem selectedEntityEditorTabItem)
        {
            SelectedTabItem = selectedEntityEditorTabItem;

            using (WaitCursor.StartWait())
            {
                switch (selectedEntityEditorTabItem.TabItemType)
                {
                    case ModelEditorTabItemType.AdvancedUnitTestResults:
                        // A view created by this navigation gets the latest XML; an existing view
                        // that already holds a document keeps it, since UpdateResultViews pushes
                        // new runs to it.
                        NavigationService.Current.NavigateTo<IAdvancedUnitTestResultsViewModel>(RegionManager, RegionNames.UnitTestAdvancedTabRegion, viewModel =>
                        {
                            if (viewModel.ProcessResultXml == null)
                            {
                                viewModel.ProcessResultXml = _processResultDoc;
                            }
                        });
                        break;
                    case ModelEditorTabItemType.UnitTestResultsSummary:
                        // The summary is filled only when it is still empty, for the same reason:
                        // later runs reach it through UpdateResultViews.
                        NavigationService.Current.NavigateTo<IUnitTestResultsSummaryViewModel>(RegionManager, RegionNames.UnitTestSummaryTabRegion, viewModel =>
                        {
                            if (viewModel.TestResults.IsNullOrEmpty())
                            {
                                viewModel.UpdateResults(_testValidationResult, _testResults);
                            }
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Configures the command handlers for this ViewModel.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            ExecuteProcessCommand = new DelegateCommand(ExecuteProcess, CanExecuteProcess);
        }

        /// <summary>
        /// Determines whether the close command can execute.
        /// </summary>
        /// <returns>True if close can execute the command; otherwise false.</returns>
        protected override bool CanExecuteCloseCommand()
        {
            // Closing is blocked while a test or its preceding build is running.
            return base.CanExecuteCloseCommand() && !IsExecutingProcess;
        }

        /// <summary>
        /// Initializes the categories that contain test cases of the implementation library.
        /// </summary>
        private void InitializeCategories()
        {
            var categories = new List<Tag>();
            var testCases = LibraryDefinitionService.Current.RetrieveTestCaseDefinitions(ProjectDefinition.ImplementationLibrary).ToList();

            // Only categories holding at least one test case of the implementation library are
            // kept, sorted by tag name.
            foreach (var tag in TagAggregationService.Current.RetrieveCategoryTags(ProjectDefinition.Context))
            {
                if (testCases.Any(test => test.Category.Equals(tag)))
                {
                    categories.Add(tag);
                }
            }

            _categories = categories.OrderBy(tag => tag.TagName).ToObservable();
        }

        /// <summary>
        /// Initializes the libraries that contain test cases.
        /// </summary>
        private void InitializeLibraries()
        {
            _libraries = ProjectDefinition.Libraries.ToList().Where(libraryDefinition => LibraryDefinitionService.Current.ContainsTestCaseDefinitions(libraryDefinition)).ToObservable();
        }

        /// <summary>
        /// Handles the completion of the test build.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The build complete event arguments.</param>
        private void OnBuildComplete(object sender, BuildCompleteEventArgs e)
        {
            if (e.Successful)
            {
                // The ticks of the successful test build are stored so that IsBuildRequired can
                // compare them with the definition services' last update timestamps on the next
                // run.
                ProjectDefinition.LastUnitTestCompileTimestamp = DateTime.Now.Ticks;
                // The test runs only after a successful build; a failed build just releases the
                // executing state so the command and Close become available again.
                RunTestProcess();
                return;
            }

            IsExecutingProcess = false;
        }

        /// <summary>
        /// Runs the selected test process in the background.
        /// </summary>
        private void RunTestProcess()
        {
            // Earlier results are cleared before the background run starts; they stay cleared if
            // the run fails.
            ProcessResult = null;
            _processResultDoc = null;
            IsResultAvailable = false;

            try
            {
                WaitCursor.StartWait();
                // The matching EndWait is deferred to OnTestProcessCompleted or
                // OnTestProcessFailed; it is called here only if scheduling itself throws, so the
                // wait cursor never stays on when no callback will run.
                BackgroundTaskUtil.ExecuteAsync(ExecuteTestProcess, OnTestProcessCompleted, OnTestProcessFailed);
            }
            catch (Exception)
            {
                WaitCursor.EndWait();
                throw;
            }
        }

        /// <summary>
        /// Determines whether the project has to be built before the test process runs.
        /// </summary>
        /// <returns><c>true</c> if a build is required; otherwise, <c>false</c>.</returns>
        private bool IsBuildRequired()
        {
            var buildRequired = false;

            // A change of build mode or of the database switch since the last build invalidates
            // the built output even when no definition has changed.
            if (_settings.UserSettings.LastBuildMode != _settings.UserSettings.BuildMode)
            {
                buildRequired = true;
            }
            else if (_settings.UserSettings.LastProjectBuildDatabaseEnabled != ProjectDefinition.IsDatabaseEnabled)
            {
                buildRequired = true;
            }
            else if (HasModelChangedSince(ProjectDefinition.LastUnitTestCompileTimestamp))
            {
                buildRequired = true;
            }

            return buildRequired;
        }

        /// <summary>
        /// Determines whether entity or process definitions have changed since the given timestamp.
        /// </summary>
        /// <param name="timestamp">The timestamp to compare with.</param>
        /// <returns><c>true</c> if definitions have changed; otherwise, <c>false</c>.</returns>
        private bool HasModelChangedSince(long timestamp)
        {
            // Both values are compared as raw numbers; a model edit after the last test build
            // gives a larger update timestamp and forces a rebuild. Example: last compile 100,
            // entity update 150 means changed.
            return timestamp < _entityDefinitionService.LastUpdateTimestamp || timestamp < _processDefinitionService.LastUpdateTimestamp;
        }

        /// <summary>
        /// Handles the successful completion of the test process.
        /// </summary>
        private void OnTestProcessCompleted()
        {
            try
            {
                // An empty serialized output leaves the previous result fields untouched;
                // IsResultAvailable is still set to true below.
                if (!string.IsNullOrEmpty(ProcessResult.SerializedOutput))
                {
                    var stream = new MemoryStream(Encoding.UTF8.GetBytes(ProcessResult.SerializedOutput));
                    var resultDoc = new XmlDocument();
                    resultDoc.Load(stream);
                    _processResultDoc = resultDoc;
                    // The result collections are replaced only together with the XML document so
                    // both tabs show the same run.
                    _testResults = ProcessResult.TestResults;
                    _testValidationResult = ProcessResult.ValidationResults;
                    UpdateResultViews();
                }

                // Set before IsResultAvailable so that the command is re-enabled when result data
                // becomes visible.
                IsExecutingProcess = false;
                IsResultAvailable = true;

                if (!InitialTestComplete)
                {
                    InitialTestComplete = true;
                }

                // Cleanup happens after the results were taken from ProcessResult, since they are
                // read above.
                _executionService.PerformCleanup();
            }
            finally
            {
                IsExecutingProcess = false;
                WaitCursor.EndWait();
            }
        }

        /// <summary>
        /// Passes the current results to the result views.
        /// </summary>
        private void UpdateResultViews()
        {
            // Only the first matching view in each region is updated; a region with no such view
            // yet gets the results when its tab is first selected.
            var advancedViewModel = RegionManager.Regions[RegionNames.UnitTestAdvancedTabRegion].Views.OfType<IAdvancedUnitTestResultsViewModel>().FirstOrDefault();
            if (advancedViewModel != null)
            {
                advancedViewModel.ProcessResultXml = _processResultDoc;
            }

            var summaryViewModel = RegionManager.Regions[RegionNames.UnitTestSummaryTabRegion].Views.OfType<IUnitTestResultsSummaryViewModel>().FirstOrDefault();
            if (summaryViewModel != null)
            {
                summaryViewModel.UpdateResults(_testValidationResult, _testResults);
            }
        }

        /// <summary>
        /// Clears the results shown in the result views.
        /// </summary>
        private void ClearResultViews()
        {
            var advancedViewModel = RegionManager.Regions[RegionNames.UnitTestAdvancedTabRegion].Views.OfType<IAdvancedUnitTestResultsViewModel>().FirstOrDefault();
            if (advancedViewModel != null)
            {
                advancedViewModel.ProcessResultXml = null;
            }

            var summaryViewModel = RegionManager.Regions[RegionNames.UnitTestSummaryTabRegion].Views.OfType<IUnitTestResultsSummaryViewModel>().FirstOrDefault();
            if (summaryViewModel != null)
            {
                summaryViewModel.ClearResults();
            }
        }

        /// <summary>
        /// Handles a failure of the test process.
        /// </summary>
        /// <param name="exception">The exception that occurred.</param>
        private void OnTestProcessFailed(Exception exception)
        {
            try
            {
                IsExecutingProcess = false;
                // Rethrows the background failure after the executing state is reset, so the
                // command and Close are enabled again however the exception is handled; the
                // finally block ends the wait cursor started in RunTestProcess.
                throw exception;
            }
            finally
            {
                WaitCursor.EndWait();
            }
        }

        /// <summary>
        /// Determines whether the test process can be executed.
        /// </summary>
        /// <returns><c>true</c> if the test process can be executed; otherwise, <c>false</c>.</returns>
        private bool CanExecuteProcess()
        {
            // A library, category or test case is not required here; the selected test process
            // alone enables the command.
            return TestProcessDefinition != null && !IsExecutingProcess;
        }

        /// <summary>
        /// Executes the selected test process, building the project first when required.
        /// </summary>
        private void ExecuteProcess()
        {
            ActiveTestProcessName = TestProcessDefinition.Name;
            _processResultDoc = null;
            _testResults = new ObservableCollection<UnitTestResult>();
            _testValidationResult = new ObservableCollection<UnitTestValidationResult>();
            IsResultAvailable = false;
            IsExecutingProcess = true;
            // Results from the previous run are removed from both tabs before the new run, so
            // stale results are never shown beside a fresh one.
            ClearResultViews();

            if (IsBuildRequired())
            {
                // Cleanup runs before the build, presumably releasing the execution service's
                // resources from the previous run before they are rebuilt.
                _executionService.PerformCleanup();
                NavigationService.Current.NavigateTo<BuildProjectNavigationParameters, IBuildProjectViewModel>(
                    RegionNames.PrimaryWorkSpace,
                    new BuildProjectNavigationParameters { BuildType = BuildType.Test, AutoBuild = true },
                    buildViewModel => AutoCleanupAction(() => buildViewModel.BuildComplete += OnBuildComplete, () => buildViewModel.BuildComplete -= OnBuildComplete));
                // The test run continues in OnBuildComplete once the build finishes;
                // IsExecutingProcess stays true meanwhile so the command and Close stay disabled.
                return;
            }

            RunTestProcess();
        }

        /// <summary>
        /// Executes the test process, attaching a debugger session when the debugger is enabled.
        /// </summary>
        private void ExecuteTestProcess()
        {
            // Port 0 is passed to the execution service when the debugger is disabled.
            var debuggerPort = 0;

            if (MiriRa.Configuration.Settings.Current.UserSettings.IsDebuggerEnabled)
            {
                debuggerPort = TcpUtil.FindRandomAvailablePort();
                DebuggerControlService.Current.StartNewSession(debuggerPort);
                // A debugger command means the test is paused at a breakpoint and waiting on the
                // user, so the wait cursor ends early instead of spinning until the process
                // completes.
                DebuggerControlService.CurrentSession.CommandReceived += (sender, args) => WaitCursor.EndWait();
            }

            try
            {
                // Runs on the background thread, so ProcessResult raises its change notifications
                // from that thread. OnTestProcessCompleted reads this value afterwards and relies
                // on it having been set.
                ProcessResult = _executionService.ExecuteProcess(TestProcessDefinition, ProjectDefinition, debuggerPort);
            }
            finally
            {
                // Ended even when no session was started; in that case the port is 0.
                DebuggerControlService.Current.EndCurrentSession(debuggerPort);
            }
        }
        #endregion Methods
    }
}

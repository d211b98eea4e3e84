/*
 * Drives the WPF build screen for the current project. It starts a build on a background task,
 * turns the stage and error events that the build raises into bindable state, and reports the
 * outcome. Navigation parameters set BuildType before OnNavigatedTo may start an automatic build.
 * PerformBuild subscribes to a new RenravelProject's events, runs Build or BuildTest, and hands
 * off to OnBuildRunWorkerCompleted, which raises BuildComplete, writes a report, looks up the
 * website URL and may close the view. The IsBuilding, purge and directory-check flags feed the
 * command CanExecute methods, so each change to those flags is followed by RaiseCanExecuteChanged.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Threading;
using Renravel.Build;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Extension;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Build;
using MiriRa.Configuration;
using MiriRa.Deployment;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.View;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.Home;
using Prism.Commands;
using Prism.Regions;

namespace Renravel.UI.View.BuildProject {
	/// <summary>
	/// Commands are created in ConfigureCommands. Several setters below call RaiseCanExecuteChanged
	/// on them, so IsBuilding and CurrentDeploymentEnvironment must not change before those
	/// commands exist.
	/// </summary>
	public class BuildProjectViewModel : ViewModelBase, IBuildProjectViewModel {
		// Fields............................................

		// very little to lock but just in case
		private static readonly object _synchRoot = new object();

		/// <summary>
		/// Handed to SaveModelPromptHelper each time a build is requested, so unsaved items can be
		/// offered for saving first.
		/// </summary>
		private readonly IRegionManager _regionManager;
		/// <summary>
		/// Supplies ExceptionLogPath, the file that WriteBuildReport appends each build's report
		/// to.
		/// </summary>
		private readonly ISettings _settings;
		/// <summary>
		/// Null means no environment is available. CanExecuteBuildCommand then refuses Deployment
		/// and Preview builds of graphical projects, and no website URL is looked up.
		/// </summary>
		private DeploymentEnvironment _currentDeploymentEnvironment;
		/// <summary>
		/// Created on first read by the Errors getter and cleared in place for each build, never
		/// replaced by this class.
		/// </summary>
		private ObservableCollection<RenravelErrorDetail> _errors;
		/// <summary>
		/// True only after the last directory check found earlier build output; purge requires it.
		/// </summary>
		private bool _isBuildDirectoryPopulated;
		private bool _isBuilding;
		/// <summary>
		/// True while CheckIfBuildDirectoryIsPopulated is querying, so purge stays disabled until
		/// the answer is known.
		/// </summary>
		private bool _isCheckingIfBuildDirectoryPopulated;
		/// <summary>
		/// True from a confirmed purge until its queued work has rechecked the directory; it
		/// disables both build and purge.
		/// </summary>
		private bool _isClearingPreviousBuilds;
		/// <summary>
		/// Environment.TickCount in milliseconds taken at build start. For example, a start of 5000
		/// and a completion at 17250 give 12.25 seconds in the progress text.
		/// </summary>
		private long _startTicks;
		private DelegateCommand<RenravelErrorDetail> _navigateToErrorSourceCommand;
		private DelegateCommand<RenravelErrorDetail> _goatSodaErrorSearchCommand;
		private DelegateCommand _buildCommand;
		private DelegateCommand _purgeCommand;
		/// <summary>
		/// Set after the first build finishes, whatever its result, and read by OnNavigatedTo to
		/// stop repeated automatic builds.
		/// </summary>
		private bool _isInitialBuildComplete;

		// Events............................................
		public event EventHandler<BuildCompleteEventArgs> BuildComplete;

		// Properties........................................
		public override string Title => string.Format("Build {0} {1}", ProjectDefinition.Group, ProjectDefinition.Name);

		/// <summary>
		/// Reads the static Current on every access, so Title, the local path and the build target
		/// follow whichever project is current at that moment, not one fixed at construction.
		/// </summary>
		public IProjectDefinition ProjectDefinition => MiriRa.Project.ProjectDefinition.Current;

		// Commands
		public DelegateCommand<RenravelErrorDetail> NavigateToErrorSourceCommand {
			get => _navigateToErrorSourceCommand;
			private set {
				OnPropertyChanging("NavigateToErrorSourceCommand");
				if (Equals(NavigateToErrorSourceCommand, value)) {
					return;
				}

				_navigateToErrorSourceCommand = value;
				OnPropertyChanged("NavigateToErrorSourceCommand");
			}
		}

		public DelegateCommand<RenravelErrorDetail> GoatSodaErrorSearchCommand {
			get => _goatSodaErrorSearchCommand;
			private set {
				OnPropertyChanging("GoatSodaErrorSearchCommand");
				if (Equals(GoatSodaErrorSearchCommand, value)) {
					return;
				}

				_goatSodaErrorSearchCommand = value;
				OnPropertyChanged("GoatSodaErrorSearchCommand");
			}
		}

		/// <summary>
		/// Unlike the private command setters above, this one checks equality before raising
		/// PropertyChanging, so assigning the same command raises no notice at all.
		/// </summary>
		public DelegateCommand BuildCommand {
			get => _buildCommand;
			set {
				if (Equals(_buildCommand, value)) {
					return;
				}

				OnPropertyChanging("BuildCommand");
				_buildCommand = value;
				OnPropertyChanged("BuildCommand");
			}
		}

		public DelegateCommand PurgeCommand {
			get => _purgeCommand;
			set {
				if (Equals(_purgeCommand, value)) {
					return;
				}

				OnPropertyChanging("PurgeCommand");
				_purgeCommand = value;
				OnPropertyChanged("PurgeCommand");
			}
		}

		/// <summary>
		/// Written from the build task's finally block. Once true, an AutoBuild navigation no
		/// longer starts a build.
		/// </summary>
		public bool IsInitialBuildComplete {
			get => _isInitialBuildComplete;
			set {
				if (_isInitialBuildComplete == value) {
					return;
				}

				OnPropertyChanging("IsInitialBuildComplete");
				_isInitialBuildComplete = value;
				OnPropertyChanged("IsInitialBuildComplete");
			}
		}

		/// <summary>
		/// True only for Deployment or Preview builds of a GraphicalProject. For example, a Test
		/// build, or a Deployment build of another project type, gives false. The final stage is
		/// then marked complete after BuildingProject, and no environment is required to build.
		/// </summary>
		public bool IsDeploymentPerformed =>
			(BuildType == BuildType.Deployment || BuildType == BuildType.Preview) &&
			ProjectDefinition.ProjectType == ProjectType.GraphicalProject;

		#region BuildType

		private BuildType _buildType;

		public BuildType BuildType {
			get => _buildType;
			private set {
				if (_buildType == value) {
					return;
				}

				// IsDeploymentPerformed and IsWebsiteAvailable are computed from BuildType, so
				// bindings to them are told to re-read along with it.
				OnPropertyChanging("IsDeploymentPerformed");

				OnPropertyChanging("IsWebsiteAvailable");


				OnPropertyChanging("BuildType");

				_buildType = value;


				OnPropertyChanged("IsDeploymentPerformed");

				OnPropertyChanged("IsWebsiteAvailable");


				OnPropertyChanged("BuildType");
			}
		}

		#endregion

		#region IsBuildSuccessful

		/// <summary>
		///     A data holder for Build Successful property value if build completed successfully.
		/// </summary>
		private bool _isBuildSuccessful;

		/// <summary>
		/// Reset to false before each build and then set from the background task's Build or
		/// BuildTest result. IsWebsiteAvailable depends on it, so that property is notified too.
		/// </summary>
		public bool IsBuildSuccessful {
			get => _isBuildSuccessful;
			private set {
				if (_isBuildSuccessful == value) {
					return;
				}

				OnPropertyChanging("IsWebsiteAvailable");
				OnPropertyChanging("IsBuildSuccessful");
				_isBuildSuccessful = value;
				OnPropertyChanged("IsWebsiteAvailable");
				OnPropertyChanged("IsBuildSuccessful");
				// Reflect IsBuildSuccessful value change to IsWebsiteAvailable Property.
			}
		}

		#endregion


		#region GeneratingIlStageState

		/// <summary>
		///     A data holder for the Build GeneratingIlStage state.
		/// </summary>
		private BuildStageState _generateIlStageState;

		/// <summary>
		///     Gets or sets a value indicating if Build Generating Il Stage is Active.
		/// </summary>
		public BuildStageState GeneratingIlStageState {
			get => _generateIlStageState;
			set {
				if (_generateIlStageState == value) {
					return;
				}

				// The four Is*Stage* flags for this stage are computed from the stored value, so
				// each of them is notified together with the state itself.
				OnPropertyChanging("IsGeneratingModelIlStageDefault");
				OnPropertyChanging("IsGeneratingModelIlStageActive");
				OnPropertyChanging("IsGeneratingModelIlStageComplete");
				OnPropertyChanging("IsGeneratingModelIlStageError");
				OnPropertyChanging("GeneratingIlStageState");
				_generateIlStageState = value;
				OnPropertyChanged("IsGeneratingModelIlStageDefault");
				OnPropertyChanged("IsGeneratingModelIlStageActive");
				OnPropertyChanged("IsGeneratingModelIlStageComplete");
				OnPropertyChanged("IsGeneratingModelIlStageError");
				OnPropertyChanged("GeneratingIlStageState");
			}
		}

		#endregion

		#region CompilingModelIlStageState

		/// <summary>
		///     A data holder for the Build CompilingModelIlStage state.
		/// </summary>
		private BuildStageState _compilingModelIlStageState;

		public BuildStageState CompilingModelIlStageState {
			get => _compilingModelIlStageState;
			set {
				if (_compilingModelIlStageState == value) {
					return;
				}

				OnPropertyChanging("IsCompilingModelIlStageDefault");
				OnPropertyChanging("IsCompilingModelIlStageActive");
				OnPropertyChanging("IsCompilingModelIlStageComplete");
				OnPropertyChanging("IsCompilingModelIlStageError");
				OnPropertyChanging("CompilingModelIlStageState");
				_compilingModelIlStageState = value;
				OnPropertyChanged("IsCompilingModelIlStageDefault");
				OnPropertyChanged("IsCompilingModelIlStageActive");
				OnPropertyChanged("IsCompilingModelIlStageComplete");
				OnPropertyChanged("IsCompilingModelIlStageError");
				OnPropertyChanged("CompilingModelIlStageState");
			}
		}

		#endregion

		#region BuildingProjectStageState

		/// <summary>
		///     A data holder for the Build BuildingProjectStage stage state.
		/// </summary>
		private BuildStageState _buildingProjectStageState;

		/// <summary>
		///     Gets or sets a value indicating if Build Stage BuildingProject Stage is Active.
		/// </summary>
		public BuildStageState BuildingProjectStageState {
			get => _buildingProjectStageState;
			set {
				if (_buildingProjectStageState == value) {
					return;
				}

				OnPropertyChanging("IsBuildingProjectStageDefault");
				OnPropertyChanging("IsBuildingProjectStageActive");
				OnPropertyChanging("IsBuildingProjectStageComplete");
				OnPropertyChanging("IsBuildingProjectStageError");
				OnPropertyChanging("BuildingProjectStageState");
				_buildingProjectStageState = value;
				OnPropertyChanged("IsBuildingProjectStageDefault");
				OnPropertyChanged("IsBuildingProjectStageActive");
				OnPropertyChanged("IsBuildingProjectStageComplete");
				OnPropertyChanged("IsBuildingProjectStageError");
				OnPropertyChanged("BuildingProjectStageState");
			}
		}

		#endregion

		#region DeployingWebsiteStageState

		/// <summary>
		///     A data holder for the Build DeployingWebsiteStageState state.
		/// </summary>
		private BuildStageState _deployingWebsiteStageState;
		
		/// <summary>
		///     Gets or sets a value indicating if Build Stage DeployingWebsite Stage is Active.
		/// </summary>
		public BuildStageState DeployingWebsiteStageState {
			get => _deployingWebsiteStageState;
			set {
				if (_deployingWebsiteStageState == value) {
					return;
				}

				OnPropertyChanging("IsDeployingWebsiteStageDefault");
				OnPropertyChanging("IsDeployingWebsiteStageActive");
				OnPropertyChanging("IsDeployingWebsiteStageComplete");
				OnPropertyChanging("IsDeployingWebsiteStageError");
				OnPropertyChanging("DeployingWebsiteStageState");
				_deployingWebsiteStageState = value;
				OnPropertyChanged("IsDeployingWebsiteStageDefault");
				OnPropertyChanged("IsDeployingWebsiteStageActive");
				OnPropertyChanged("IsDeployingWebsiteStageComplete");
				OnPropertyChanged("IsDeployingWebsiteStageError");
				OnPropertyChanged("DeployingWebsiteStageState");
			}
		}

		#endregion

		#region CompleteStageState

		/// <summary>
		///     A data holder for the Build CompleteStageState state.
		/// </summary>
		private BuildStageState _completeStageState;

		public BuildStageState CompleteStageState {
			get => _completeStageState;
			set {
				if (_completeStageState == value) {
					return;
				}

				// BuildStatusText also depends on the final stage, so it is notified here. This
				// stage has no Active flag, because no Begin event sets it.
				OnPropertyChanging("IsCompleteStageDefault");
				OnPropertyChanging("IsCompleteStageComplete");
				OnPropertyChanging("BuildStatusText");
				OnPropertyChanging("IsCompleteStageError");
				OnPropertyChanging("CompleteStageState");
				_completeStageState = value;
				OnPropertyChanged("IsCompleteStageDefault");
				OnPropertyChanged("IsCompleteStageComplete");
				OnPropertyChanged("BuildStatusText");
				OnPropertyChanged("IsCompleteStageError");
				OnPropertyChanged("CompleteStageState");
			}
		}

		#endregion

		#region BuildStatusText

		/// <summary>
		///     Gets a value indicating The BuildStatusText.
		/// </summary>
		public string BuildStatusText {
			// Cases are checked in order. A complete final stage wins; otherwise any error blanks
			// the text; anything else reads as Building. A non-empty result gets the user's
			// BuildMode appended in parentheses, so "Building" becomes "Building (<BuildMode>)".
			// The error case stays empty, and the error count is reported by BuildErrorStatusText.
			get {
				var status = "Build";
				if (IsCompleteStageComplete) {
					status = "Build Complete";
				}
				else if (Errors != null && Errors.Count > 0) {
					status = "";
				}
				else if (!IsCompleteStageComplete) {
					status = "Building";
				}

				if (!string.IsNullOrEmpty(status)) {
					status = string.Format("{0} ({1})", status, MiriRa.Configuration.Settings.Current.UserSettings.BuildMode);
				}

				return status;
			}
		}

		#endregion

		#region BuildErrorStatusText

		/// <summary>
		///     Gets a value indicating The BuildErrorStatusText.
		/// </summary>
		public string BuildErrorStatusText {
			// Empty when there are no errors. With three errors it reads "Build failed with 3
			// Errors", followed by the BuildMode in parentheses.
			get {
				var status = string.Empty;
				if (Errors != null && Errors.Count > 0) {
					status = string.Format("Build failed with {0} Errors", Errors.Count);
				}

				if (!string.IsNullOrEmpty(status)) {
					status = string.Format("{0} ({1})", status, MiriRa.Configuration.Settings.Current.UserSettings.BuildMode);
				}

				return status;
			}
		}

		#endregion

		#region BuildProgressText

		private string _buildProgressText;

		/// <summary>
		///     Gets or sets a value indicating The BuildProgressMessage.
		/// </summary>
		public string BuildProgressText {
			get => _buildProgressText;
			set {
				// Written by Information, Begin and End build events and at completion. The
				// ordinal comparison skips the notice when the same message arrives twice in a
				// row.
				if (string.Equals(_buildProgressText, value, StringComparison.Ordinal)) {
					return;
				}

				OnPropertyChanging("BuildProgressText");
				_buildProgressText = value;
				OnPropertyChanged("BuildProgressText");
			}
		}

		#endregion


		#region Errors

		/// <summary>
		///     Gets or sets a value indicating the list of build errors.
		/// </summary>
		public ObservableCollection<RenravelErrorDetail> Errors {
			// The getter creates the collection lazily, so it never returns null. PerformBuild
			// clears this same instance, which keeps the collection-synchronization registration
			// and bound views attached to it.
			get => _errors ?? (_errors = new ObservableCollection<RenravelErrorDetail>());
			set {
				OnPropertyChanging("BuildStatusText");
				OnPropertyChanging("BuildErrorStatusText");
				OnPropertyChanging("Errors");
				if (Equals(Errors, value)) {
					return;
				}
				_errors = value;
				// Both status texts are computed from Errors, so replacing the collection notifies
				// them as well.
				OnPropertyChanged("BuildStatusText");
				OnPropertyChanged("BuildErrorStatusText");
				OnPropertyChanged("Errors");
			}
		}

		#endregion

		#region IsGeneratingModelIlStageDefault

		/// <summary>
		///     Gets a value indicating if Build Stage GeneratingModelIl is Default.
		/// </summary>
		public bool IsGeneratingModelIlStageDefault => GeneratingIlStageState == BuildStageState.Default;

		#endregion

		#region IsGeneratingModelIlStageActive

		/// <summary>
		///     Gets a value indicating if Build Stage GeneratingModelIl is Active.
		/// </summary>
		public bool IsGeneratingModelIlStageActive => GeneratingIlStageState == BuildStageState.Active;

		#endregion

		#region IsGeneratingModelIlStageComplete

		/// <summary>
		///     Gets a value indicating if Build Stage GeneratingModelIl is Complete.
		/// </summary>
		public bool IsGeneratingModelIlStageComplete => GeneratingIlStageState == BuildStageState.Complete;

		#endregion

		#region IsGeneratingModelIlStageError

		/// <summary>
		///     Gets a value indicating if Build Stage GeneratingModelIl is Error.
		/// </summary>
		public bool IsGeneratingModelIlStageError => GeneratingIlStageState == BuildStageState.Error;

		#endregion

		#region IsCompilingModelIlStageDefault

		/// <summary>
		///     Gets a value indicating if Build Stage CompilingModelIl is Default.
		/// </summary>
		public bool IsCompilingModelIlStageDefault => CompilingModelIlStageState == BuildStageState.Default;

		#endregion

		#region IsCompilingModelIlStageActive

		/// <summary>
		///     Gets a value indicating if Build Stage CompilingModelIl is Active.
		/// </summary>
		public bool IsCompilingModelIlStageActive => CompilingModelIlStageState == BuildStageState.Active;

		#endregion

		#region IsCompilingModelIlStageComplete

		/// <summary>
		///     Gets a value indicating if Build Stage CompilingModelIl is Complete.
		/// </summary>
		public bool IsCompilingModelIlStageComplete => CompilingModelIlStageState == BuildStageState.Complete;

		#endregion

		#region IsCompilingModelIlStageError

		/// <summary>
		///     Gets a value indicating if Build Stage CompilingModelIl is Error.
		/// </summary>
		public bool IsCompilingModelIlStageError => CompilingModelIlStageState == BuildStageState.Error;

		#endregion

		#region IsBuildingProjectStageDefault

		/// <summary>
		///     Gets a value indicating if Build Stage BuildingProject is Default.
		/// </summary>
		public bool IsBuildingProjectStageDefault => BuildingProjectStageState == BuildStageState.Default;

		#endregion

		#region IsBuildingProjectStageActive

		/// <summary>
		///     Gets a value indicating if Build Stage BuildingProject is Active.
		/// </summary>
		public bool IsBuildingProjectStageActive => BuildingProjectStageState == BuildStageState.Active;

		#endregion

		#region IsBuildingProjectStageComplete

		/// <summary>
		///     Gets a value indicating if Build Stage BuildingProject is Complete.
		/// </summary>
		public bool IsBuildingProjectStageComplete => BuildingProjectStageState == BuildStageState.Complete;

		#endregion

		#region IsBuildingProjectStageError

		/// <summary>
		///     Gets a value indicating if Build Stage BuildingProject is Error.
		/// </summary>
		public bool IsBuildingProjectStageError => BuildingProjectStageState == BuildStageState.Error;

		#endregion

		#region IsDeployingWebsiteStageDefault

		/// <summary>
		///     Gets a value indicating if Build Stage DeployingWebsiteStage is Default.
		/// </summary>
		public bool IsDeployingWebsiteStageDefault => DeployingWebsiteStageState == BuildStageState.Default;

		#endregion

		#region IsDeployingWebsiteStageActive

		/// <summary>
		///     Gets a value indicating if Build Stage DeployingWebsiteStage is Active.
		/// </summary>
		public bool IsDeployingWebsiteStageActive => DeployingWebsiteStageState == BuildStageState.Active;

		#endregion

		#region IsDeployingWebsiteStageComplete

		/// <summary>
		///     Gets a value indicating if Build Stage DeployingWebsiteStage is Complete.
		/// </summary>
		public bool IsDeployingWebsiteStageComplete => DeployingWebsiteStageState == BuildStageState.Complete;

		#endregion

		#region IsDeployingWebsiteStageError

		/// <summary>
		///     Gets a value indicating if Build Stage DeployingWebsiteStage is Error.
		/// </summary>
		public bool IsDeployingWebsiteStageError => DeployingWebsiteStageState == BuildStageState.Error;

		#endregion

		#region IsCompleteStageDefault

		/// <summary>
		///     Gets a value indicating if Build Stage is Default.
		/// </summary>
		public bool IsCompleteStageDefault => CompleteStageState == BuildStageState.Default;

		#endregion

		#region IsCompleteStageComplete

		/// <summary>
		///     Gets a value indicating if Build Stage is Complete.
		/// </summary>
		public bool IsCompleteStageComplete => CompleteStageState == BuildStageState.Complete;

		#endregion

		#region IsCompleteStageError

		/// <summary>
		///     Gets a value indicating if Build Stage Complete is Error.
		/// </summary>
		public bool IsCompleteStageError => CompleteStageState == BuildStageState.Error;

		#endregion

		#region IsBuilding

		/// <summary>
		///     Gets a value indicating if the building is in progress.
		/// </summary>
		public bool IsBuilding {
			// Besides IsWebsiteAvailable, the CanExecute of both error commands reads this flag,
			// so those commands are re-queried here. Callers re-query the build and purge commands
			// themselves.
			get => _isBuilding;
			private set {
				if (_isBuilding == value) {
					return;
				}

				OnPropertyChanging("IsWebsiteAvailable");
				OnPropertyChanging("IsBuilding");
				_isBuilding = value;
				OnPropertyChanged("IsWebsiteAvailable");
				OnPropertyChanged("IsBuilding");
				// These calls dereference the commands, so this setter relies on ConfigureCommands
				// having run.
				NavigateToErrorSourceCommand.RaiseCanExecuteChanged();
				GoatSodaErrorSearchCommand.RaiseCanExecuteChanged();
			}
		}

		#endregion

		#region CurrentDeploymentEnvironment

		/// <summary>
		///     Gets or sets environment to used to build definitions.
		/// </summary>
		public DeploymentEnvironment CurrentDeploymentEnvironment {
			get => _currentDeploymentEnvironment;
			set {
				if (Equals(_currentDeploymentEnvironment, value)) {
					return;
				}

				OnPropertyChanging("IsDeploymentEnvironmentAvailable");
				OnPropertyChanging("IsWebsiteAvailable");
				OnPropertyChanging("CurrentDeploymentEnvironment");
				_currentDeploymentEnvironment = value;
				OnPropertyChanged("IsDeploymentEnvironmentAvailable");
				OnPropertyChanged("IsWebsiteAvailable");
				OnPropertyChanged("CurrentDeploymentEnvironment");
				// Gaining or losing an environment can flip CanExecuteBuildCommand for Deployment
				// and Preview builds of graphical projects, so the build command is re-queried.
				BuildCommand.RaiseCanExecuteChanged();
			}
		}

		#endregion

		#region IsDeploymentEnvironmentAvailable

		/// <summary>
		///     Gets a value indicating whether any build environments are available.
		/// </summary>
		public bool IsDeploymentEnvironmentAvailable => CurrentDeploymentEnvironment != null;

		#endregion

		#region WebsiteUrl

		private string _websiteUrl;

		/// <summary>
		///     Gets or sets a value indicating URL used to host the website.
		/// </summary>
		public string WebsiteUrl {
			// Cleared at the start of each build and set only after a successful Deployment build.
			// It may hold a message text instead of a URL when no default view is found.
			get => _websiteUrl;
			set {
				if (string.Equals(_websiteUrl, value, StringComparison.Ordinal)) {
					return;
				}

				OnPropertyChanging("IsWebsiteAvailable");
				OnPropertyChanging("WebsiteUrl");
				_websiteUrl = value;
				OnPropertyChanged("IsWebsiteAvailable");
				OnPropertyChanged("WebsiteUrl");
			}
		}

		#endregion

		#region DefaultViewExists

		/// <summary>
		/// False both before any deployment build and when the URL lookup found no default view.
		/// </summary>
		private bool _defaultViewExists;

		/// <summary>
		///     Gets or sets a value indicating if at least one Default View exists.
		/// </summary>
		public bool DefaultViewExists {
			get => _defaultViewExists;
			set {
				if (_defaultViewExists == value) {
					return;
				}

				OnPropertyChanging("DefaultViewExists");
				_defaultViewExists = value;
				OnPropertyChanged("DefaultViewExists");
			}
		}

		#endregion


		#region IsWebsiteAvailable

		/// <summary>
		///     Gets a value indicating whether Website Deployment can performed.
		/// </summary>
		public bool IsWebsiteAvailable =>
			IsDeploymentEnvironmentAvailable && BuildType == BuildType.Deployment &&
			!IsBuilding && IsBuildSuccessful && WebsiteUrl.IsNotEmpty();

		#endregion

		// Constructor.......................................
		public BuildProjectViewModel(IBuildProjectView view, ISettings settings, IRegionManager regionManager) :
			base(view) {
			_settings = settings;
			_regionManager = regionManager;
		}

		// Prism Lifecycle Methods...........................
		protected override void OnNavigatingTo(NavigationContext navigationContext) {
			// BuildType is taken here, before OnNavigatedTo, so the CanExecuteBuildCommand check
			// made there already sees the requested type.
			base.OnNavigatingTo(navigationContext);
			var parameters = new BuildProjectNavigationParameters(navigationContext.Parameters);
			BuildType = parameters.BuildType;
		}

		protected override void OnNavigatedTo(NavigationContext navigationContext) {
			base.OnNavigatedTo(navigationContext);
			var parameters = new BuildProjectNavigationParameters(navigationContext.Parameters);
			// The environment is refreshed on every navigation and is set before the auto-build
			// check. CanExecuteBuildCommand needs it for Deployment and Preview builds of
			// graphical projects.
			CurrentDeploymentEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();
			// An automatic build starts only when the parameters ask for one, the command could
			// run, and no build has finished yet. For example, returning to this view after a
			// first build does not start a second one.
			if (parameters.AutoBuild && CanExecuteBuildCommand() && !IsInitialBuildComplete) {
				PerformBuildCommand();
			}
		}

		protected override void Initialize() {
			base.Initialize();
			// The directory check runs through BackgroundTaskUtil. Until it finishes,
			// _isBuildDirectoryPopulated keeps its current value of false, so purge stays
			// disabled.
			BackgroundTaskUtil.ExecuteAsync(CheckIfBuildDirectoryIsPopulated);
		}

		// Protected.........................................
		protected override void ConfigureCommands() {
			base.ConfigureCommands();
			// Prism DelegateCommand does not re-query these predicates by itself. That is why each
			// change to a flag the predicates read is followed by an explicit
			// RaiseCanExecuteChanged.
			BuildCommand = new DelegateCommand(PerformBuildCommand, CanExecuteBuildCommand);
			PurgeCommand = new DelegateCommand(PerformPurgeCommand, CanExecutePurgeCommand);
			NavigateToErrorSourceCommand =
				new DelegateCommand<RenravelErrorDetail>(NavigateToErrorSourceCommandExecute,
					NavigateToErrorSourceCommandCanExecute);
			GoatSodaErrorSearchCommand =
				new DelegateCommand<RenravelErrorDetail>(GoatSodaErrorSearchCommandExecute,
					GoatSodaErrorSearchCommandCanExecute);
		}

		// perform confirmation cleanup
		protected void HandlePurgeAction(ConfirmationResult confirmationResult) {
			// Any result other than Confirm leaves every flag and the build directory untouched.
			if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm) {
				using (WaitCursor.StartWait()) {
					// The flag is raised before the work is queued, so both commands are already
					// disabled while the clear waits to run.
					_isClearingPreviousBuilds = true;
					PurgeCommand.RaiseCanExecuteChanged();
					BuildCommand.RaiseCanExecuteChanged();
					// The reset, clear and recheck run as one dispatcher action at Background
					// priority. The flag is cleared only after the recheck, so purge becomes
					// available again only if output still remains.
					Dispatcher.ExecAction(DispatcherPriority.Background, () => {
						BuildService.Current.ResetPreviousBuildStatus(ProjectDefinition);
						BuildService.Current.ClearBuildDirectory(ProjectDefinition, false, false);

						// recheck the build status...
						CheckIfBuildDirectoryIsPopulated();
						_isClearingPreviousBuilds = false;
						PurgeCommand.RaiseCanExecuteChanged();
						BuildCommand.RaiseCanExecuteChanged();
					});
				}
			}
		}

		// Private...........................................
		private void CheckIfBuildDirectoryIsPopulated() {
			// Forcing populated to false before querying keeps purge disabled for the whole check,
			// together with the checking flag that CanExecutePurgeCommand also tests.
			_isCheckingIfBuildDirectoryPopulated = true;
			_isBuildDirectoryPopulated = false;
			PurgeCommand.RaiseCanExecuteChanged();
			_isBuildDirectoryPopulated = BuildService.Current.IsBuildDirectoryPopulated(ProjectDefinition);
			_isCheckingIfBuildDirectoryPopulated = false;
			PurgeCommand.RaiseCanExecuteChanged();
		}

		private void OnBuildComplete(BuildCompleteEventArgs args) {
			// Copying the delegate to a local before the null test means a handler removed in
			// between cannot cause a call through null.
			var buildCompleteHandler = BuildComplete;
			if (buildCompleteHandler != null) {
				buildCompleteHandler(this, args);
			}
		}

		/// <summary>
		/// Completion callback handed to BackgroundTaskUtil.ExecuteAsync after the build delegate.
		/// By this point IsBuildSuccessful holds the result of Build or BuildTest.
		/// </summary>
		private void OnBuildRunWorkerCompleted() {
			try {
				// Subscribers receive BuildType and the result before the report is written and
				// before any URL lookup.
				var completeArgs = new BuildCompleteEventArgs(BuildType, IsBuildSuccessful);
				OnBuildComplete(completeArgs);

				WriteBuildReport();

				// Elapsed time is the TickCount difference in milliseconds converted to seconds.
				// For example, 42350 ms is shown as 42.35.
				BuildProgressText = string.Format("Build Completed at {0} in {1} secs.", DateTime.Now,
					Convert.ToString(TimeSpan
						.FromMilliseconds(Environment.TickCount - _startTicks)
						.TotalSeconds));
			}
			finally {
				// The finally block restores idle state even if a BuildComplete handler or the
				// report write throws. It then rechecks the directory, because the build may have
				// created output that purge can now remove.
				WaitCursor.EndWait();
				IsBuilding = false;
				BuildCommand.RaiseCanExecuteChanged();
				PurgeCommand.RaiseCanExecuteChanged();
				BackgroundTaskUtil.ExecuteAsync(CheckIfBuildDirectoryIsPopulated);
			}

			// The URL is looked up only for successful Deployment builds with an environment.
			// These are the same conditions IsWebsiteAvailable tests, apart from IsBuilding, which
			// is already false here.
			if (IsDeploymentEnvironmentAvailable && BuildType == BuildType.Deployment && IsBuildSuccessful) {
				WebsiteUrl = DeploymentEnvironmentService.Current.RetrieveDefaultViewUrl(
					CurrentDeploymentEnvironment, OperatingContext);
				// An empty URL while view definitions exist means there is no default view, so a
				// message takes the URL's place. With no view definitions at all, WebsiteUrl keeps
				// whatever the lookup returned.
				if (WebsiteUrl.IsEmpty()) {
					var viewDefinitions = ViewDefinitionService.Current.RetrieveDefinitions(OperatingContext);
					if (viewDefinitions.Any()) {
						DefaultViewExists = false;
						WebsiteUrl = "No Default View exists.";
					}
				}
				else {
					DefaultViewExists = true;
				}
			}

			// update the build timestamp of the current project if the build was a success
			if (IsBuildSuccessful) {
				// Stored as local-time DateTime ticks, and only for successful builds.
				ProjectDefinition.LastBuildTimestamp = DateTime.Now.Ticks;
			}

			// now dismiss ourselves
			if (IsBuildSuccessful &&
			    (BuildType == BuildType.Test || BuildType == BuildType.Preview)) {
				if (CloseCommand.CanExecute()) {
					CloseCommand.Execute();
				}
			}
		}

		/// <summary>
		/// Appends a block to the file at ExceptionLogPath and never overwrites it. The block has a
		/// banner with a local timestamp, then one tab-separated line per error giving category, IL
		/// item, library, line, column and message. When Errors is empty, it has only a success
		/// banner.
		/// </summary>
		private void WriteBuildReport() {
			var buildReport = new StringBuilder();

			if (Errors.Count > 0) {
				buildReport.AppendFormat("{0}=============================== Build Errors       {1} ==============================={0}",
					Environment.NewLine, DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt zzz"));
				foreach (var error in Errors) {
					buildReport.Append(error.Category + "\t");
					buildReport.Append(error.IlItem + "\t");
					buildReport.Append(error.LibraryName + "\t");
					buildReport.AppendFormat("Line: {0} ", error.Line);
					buildReport.AppendFormat("Column: {0}\t", error.Column);
					buildReport.AppendLine(error.Message);
				}
			}
			else {
				buildReport.AppendFormat("{0}=============================== Build Successfull  {1} ==============================={0}",
					Environment.NewLine, DateTime.Now.ToString("MM/dd/yyyy hh:mm:ss.fff tt zzz"));
			}

			// The trailing newline separates this report from the next one appended to the same
			// file.
			buildReport.Append(Environment.NewLine);

			File.AppendAllText(_settings.ExceptionLogPath, Convert.ToString(buildReport));
		}

		/// <summary>
		/// No purge work happens here. HandlePurgeAction receives the user's answer from the dialog
		/// service and does the clearing.
		/// </summary>
		private void PerformPurgeCommand() {
			ConfirmationDialogService.Current.Show(ConfirmationType.YesNo,
				"Are you sure you want to delete all previous builds?",
				"This cannot be undone.", HandlePurgeAction);
		}

		/// <summary>
		/// All four conditions must hold. For example, once a build starts, IsBuilding alone
		/// disables purge even when old output exists.
		/// </summary>
		private bool CanExecutePurgeCommand() {
			return _isBuildDirectoryPopulated && !_isCheckingIfBuildDirectoryPopulated &&
			       !_isClearingPreviousBuilds && !IsBuilding;
		}

		/// <summary>
		/// A null detail does nothing. An error with a ModelDefinition opens that model. An error
		/// without one opens the project's home in the primary workspace: the implementation home
		/// for graphical projects, the library home for any other type.
		/// </summary>
		private void NavigateToErrorSourceCommandExecute(RenravelErrorDetail errorDetail) {
			if (errorDetail != null) {
				if (errorDetail.ModelDefinition != null) {
					ModelNavigationService.Current.Navigate(errorDetail.ModelDefinition, OperatingContext);
				}
				else {
					// a libary build error...
					// lets navigate to the project's home
					if (ProjectDefinition.ProjectType == ProjectType.GraphicalProject) {
						NavigationService.Current.NavigateTo<IImplementationHomeViewModel>(RegionNames.PrimaryWorkSpace);
					}
					else {
						NavigationService.Current.NavigateTo<ILibraryHomeViewModel>(RegionNames.PrimaryWorkSpace);
					}
				}
			}
		}

		/// <summary>
		/// A null detail or message does nothing. Otherwise the message text is appended directly
		/// to GoatSodaSearchUrl and opened in the default browser.
		/// </summary>
		private void GoatSodaErrorSearchCommandExecute(RenravelErrorDetail errorDetail) {
			if (errorDetail != null && errorDetail.Message != null) {
				WebUtil.OpenDefaultBrowser(MiriRa.Configuration.Settings.Current.GoatSodaSearchUrl + errorDetail.Message);
			}
		}

		/// <summary>
		/// Both error commands ignore their argument and are disabled only while a build runs.
		/// </summary>
		private bool NavigateToErrorSourceCommandCanExecute(RenravelErrorDetail errorDetail) {
			return !IsBuilding;
		}

		private bool GoatSodaErrorSearchCommandCanExecute(RenravelErrorDetail arg) {
			return !IsBuilding;
		}

		/// <summary>
		/// Deployment and Preview builds of graphical projects need an environment, and every build
		/// waits for a running build or purge to end. For example, a Test build with no environment
		/// is allowed once idle.
		/// </summary>
		private bool CanExecuteBuildCommand() {
			if (IsDeploymentPerformed && IsDeploymentEnvironmentAvailable == false) {
				return false;
			}

			return !IsBuilding && !_isClearingPreviousBuilds;
		}

		/// <summary>
		/// The build itself starts only through the prompt helper, which is given PerformBuild as
		/// the action to run.
		/// </summary>
		private void PerformBuildCommand() {
			var prompt = new SaveModelPromptHelper(_regionManager);
			prompt.TryPerformAction(
				"All changes must be saved before building.  Save the following items to continue.",
				PerformBuild);
		}

		private void PerformBuild() {
			try {
				// IsBuilding is set first, so the error commands disable before any other state
				// changes.
				IsBuilding = true;

				WebsiteUrl = null;
				DefaultViewExists = false;
				BuildCommand.RaiseCanExecuteChanged();
				PurgeCommand.RaiseCanExecuteChanged();

				_startTicks = Environment.TickCount;
				// Errors is cleared in place. EnableCollectionSynchronization then registers the
				// same lock that RenravelErrorEvent holds while adding, so WPF bindings can read
				// the collection while the build task adds to it.
				Errors.Clear();
				Dispatcher.ExecAction(() => { System.Windows.Data.BindingOperations.EnableCollectionSynchronization(Errors, _synchRoot); });

				// Clearing the collection does not raise change notices for these computed texts,
				// so they are refreshed explicitly.
				OnPropertyChanged("BuildStatusText");
				OnPropertyChanged("BuildErrorStatusText");


				// Set Wait Cursor...
				WaitCursor.StartWait();
				// The wait cursor started above is ended in OnBuildRunWorkerCompleted, in every
				// RenravelErrorEvent, and in the catch below.
				var projectPath = ProjectDefinition.GetLocalPath();

				var renravelProject = new RenravelProject(projectPath, ProjectDefinition);
				// Handlers are attached to this new project before the task starts and detached in
				// the task's finally block, so only this run's events reach the view model.
				renravelProject.RenravelBuildEvent += RenravelBuildEvent;
				renravelProject.RenravelErrorEvent += RenravelErrorEvent;
				// Reset before starting, so the previous build's result cannot show while this one
				// runs.
				IsBuildSuccessful = false;
				// Deployment and Preview builds call Build; every other type calls BuildTest. Both
				// branches publish BuildBeginEvent before and BuildEndEvent after, whatever the
				// outcome, then continue in OnBuildRunWorkerCompleted.
				if (BuildType == BuildType.Deployment || BuildType == BuildType.Preview) {
						BackgroundTaskUtil.ExecuteAsync(
								() => {
									try {
										CompositeEventBase<BuildBeginEvent, BuildEventData>.PublishEvent(new BuildEventData());
										IsBuildSuccessful = renravelProject.Build();
									}
									finally {
										renravelProject.RenravelBuildEvent -= RenravelBuildEvent;
										renravelProject.RenravelErrorEvent -= RenravelErrorEvent;
										CompositeEventBase<BuildEndEvent, BuildEventData>.PublishEvent(new BuildEventData());
										// Marked even when the build fails or throws, so an
										// AutoBuild navigation never repeats the first build.
										if (!IsInitialBuildComplete) {
											IsInitialBuildComplete = true;
										}
									}
								},
								OnBuildRunWorkerCompleted);
				}
				else {
					BackgroundTaskUtil.ExecuteAsync(
							() => {
								try {
									CompositeEventBase<BuildBeginEvent, BuildEventData>.PublishEvent(new BuildEventData());
									IsBuildSuccessful = renravelProject.BuildTest();
								}
								finally {
									renravelProject.RenravelBuildEvent -= RenravelBuildEvent;
									renravelProject.RenravelErrorEvent -= RenravelErrorEvent;
									CompositeEventBase<BuildEndEvent, BuildEventData>.PublishEvent(new BuildEventData());
									if (!IsInitialBuildComplete) {
										IsInitialBuildComplete = true;
									}
								}
							},
							OnBuildRunWorkerCompleted);
				}
			}
			catch (Exception) {
				// Only failures during setup and task start land here. The reset mirrors the
				// finally block in OnBuildRunWorkerCompleted, and the exception is then rethrown
				// to the caller.
				WaitCursor.EndWait();
				IsBuilding = false;
				BuildCommand.RaiseCanExecuteChanged();
				PurgeCommand.RaiseCanExecuteChanged();
				throw;
			}
		}

		/// <summary>
		/// A null detail is ignored. Event types other than the three handled change no state, yet
		/// they still lead to the stage event published below for other listeners.
		/// </summary>
		private void RenravelBuildEvent(object sender, RenravelBuildEventArgs args) {
			var buildDetail = args.BuildDetail;
			if (buildDetail != null) {
				switch (buildDetail.Type) {
					case RenravelBuildEventType.Information:
						BuildProgressText = buildDetail.Message;
						break;
					case RenravelBuildEventType.Begin:
						ProcessStageStart(buildDetail);
						break;
					case RenravelBuildEventType.End:
						ProcessStageComplete(buildDetail);
						break;
				}

				CompositeEventBase<Renravel.UI.Common.UserControls.RenravelBuildEvent, Renravel.UI.Common.UserControls.RenravelBuildEventData>.PublishEvent(
					new Renravel.UI.Common.UserControls.RenravelBuildEventData(buildDetail.Stage));
			}
		}

		/// <summary>
		/// Starting GeneratingIl resets every later stage to Default, which clears marks left by a
		/// previous run when a new run begins with it. Each other stage only marks itself Active.
		/// </summary>
		private void ProcessStageStart(RenravelBuildDetail args) {
			switch (args.Stage) {
				case RenravelBuildStage.GeneratingIl:
					GeneratingIlStageState = BuildStageState.Active;
					CompilingModelIlStageState = BuildStageState.Default;
					BuildingProjectStageState = BuildStageState.Default;
					DeployingWebsiteStageState = BuildStageState.Default;
					CompleteStageState = BuildStageState.Default;
					break;
				case RenravelBuildStage.CompilingIl:
					CompilingModelIlStageState = BuildStageState.Active;
					break;
				case RenravelBuildStage.BuildingProject:
					BuildingProjectStageState = BuildStageState.Active;
					break;
				case RenravelBuildStage.DeployingWebsite:
					DeployingWebsiteStageState = BuildStageState.Active;
					break;
			}

			// Begin messages replace the progress text whatever the stage.
			BuildProgressText = args.Message;
		}

		/// <summary>
		/// A Complete detail marks its stage done, otherwise Error. The final stage is set complete
		/// when BuildingProject or DeployingWebsite succeeds, and set to Error only by a failed
		/// detail for the Complete stage itself.
		/// </summary>
		private void ProcessStageComplete(RenravelBuildDetail args) {
			if (args.Complete) {
				switch (args.Stage) {
					case RenravelBuildStage.GeneratingIl:
						GeneratingIlStageState = BuildStageState.Complete;
						break;
					case RenravelBuildStage.CompilingIl:
						CompilingModelIlStageState = BuildStageState.Complete;
						break;
					case RenravelBuildStage.BuildingProject:
						BuildingProjectStageState = BuildStageState.Complete;
						// A build without the deployment stage has the final stage marked
						// complete once the project build finishes.
						if (!IsDeploymentPerformed) {
							CompleteStageState = BuildStageState.Complete;
						}

						break;
					case RenravelBuildStage.DeployingWebsite:
						DeployingWebsiteStageState = BuildStageState.Complete;
						CompleteStageState = BuildStageState.Complete;
						break;
				}
			}
			else {
				switch (args.Stage) {
					case RenravelBuildStage.GeneratingIl:
						GeneratingIlStageState = BuildStageState.Error;
						break;
					case RenravelBuildStage.CompilingIl:
						CompilingModelIlStageState = BuildStageState.Error;
						break;
					case RenravelBuildStage.BuildingProject:
						BuildingProjectStageState = BuildStageState.Error;
						break;
					case RenravelBuildStage.DeployingWebsite:
						DeployingWebsiteStageState = BuildStageState.Error;
						break;
					case RenravelBuildStage.Complete:
						CompleteStageState = BuildStageState.Error;
						break;
				}
			}

			// For example, a completed stage with the message "Compiling" ends as "Compiling
			// Done", while a failed one keeps the message alone.
			BuildProgressText = args.Message;
			BuildProgressText += args.Complete ? " Done" : string.Empty;
		}

		/// <summary>
		/// Each error is logged if it carries an exception, then added under the shared lock. The
		/// texts are re-announced so the error count shows at once.
		/// </summary>
		private void RenravelErrorEvent(object sender, RenravelErrorEventArgs args) {
			try {
				var errorDetail = args.ErrorDetail;
				if (errorDetail != null) {
					if (errorDetail.Exception != null) {
						ExceptionLogger.LogException(errorDetail.Exception, "performing build");
					}

					lock (_synchRoot) {
						Errors.Add(errorDetail);
					}
					OnPropertyChanged("Errors");
					OnPropertyChanged("BuildStatusText");
					OnPropertyChanged("BuildErrorStatusText");
				}
			}
			finally {
				// The wait cursor ends on every error event, even one whose detail is null.
				WaitCursor.EndWait();
			}
		}

		
	}
}

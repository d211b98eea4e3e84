/*
 * Drives the database update from the settings view. The update command checks source-control
 * connectivity, asks for confirmation, clears the database directory and then builds the database
 * in a background task. A successful build hands off to DataChangeExecutionService.UpdateDatabase
 * with the regenerate and optimize choices. Progress comes back through UpdateDatabaseEvent, whose
 * handler records the status and clears the updating flag on Complete, Error or Cancelled.
 * IsUpdatingDatabase and the current deployment environment gate the command, and the regenerate
 * option is forced on and locked when the environment differs from the one last generated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using Renravel.Build;
using Renravel.Common;
using Renravel.Common.Configuration;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Build;
using MiriRa.Configuration;
using MiriRa.Data;
using MiriRa.Deployment;
using MiriRa.Project;
using Prism.Commands;
using Prism.Events;

namespace Renravel.DataManagement.Common.View.DatabaseSettingsView
{
    #region Overhead

    public class DatabaseSettingsViewModel : ViewModelBase, IDatabaseSettingsViewModel
    {
        /// <summary>
        /// Default environment, captured once in Initialize; when it is null the update command is
        /// disabled and an id mismatch cannot force regeneration.
        /// </summary>
        DeploymentEnvironment _currentDeploymentEnvironment;
        bool _isDatabaseEnabled;
        bool _regenerateDatabase;

        #region Constructors
        
        public DatabaseSettingsViewModel(IDatabaseSettingsView view)
            : base(view, false)
        {
            // Initialize dereferences UpdateDatabaseCommand, so the command must already exist
            // when this runs.
            PerformInitialize();
        }

        #endregion

        #region Configuration

        protected override void Initialize()
        {
            base.Initialize();
            
            DatabaseUpdateStatus = DatabaseUpdateStatus.None;

            IsRegenerateDatabaseEnabled = true;

            IsUpdatingDatabase = false;

            IsDatabaseBuildSuccessful = false;

            // Must be read before the check below, which compares this environment's Id with the
            // last generated one.
            _currentDeploymentEnvironment = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();

            // Example: if no environment was ever generated (stored id null), this is true, so the
            // checkbox is ticked and locked; a matching id, or no current environment, leaves the
            // user's choice free.
            if (ShouldForceRegenerateDbCheckbox())
            {
                RegenerateDatabase = true;
                IsRegenerateDatabaseEnabled = false;

                // As regenerate was not set by the user, always confirm build operation is successful and complete
                IsDatabaseBuildSuccessful = false;
            }

            UpdateDatabaseCommand.RaiseCanExecuteChanged();
        }

        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            // CanUpdateDatabase is only re-queried when RaiseCanExecuteChanged is called, which
            // the flag-changing methods below do after each change.
            UpdateDatabaseCommand = new DelegateCommand(OnUpdateDatabase, CanUpdateDatabase);
        }

        protected override void ConfigureEvents()
        {
            base.ConfigureEvents();

            // The subscribe action is paired with its unsubscribe counterpart and both go to
            // AutoCleanupAction, so status events are routed to SetDatabaseUpdateStatus.
            AutoCleanupAction(
                () => CompositeEventBase<UpdateDatabaseEvent, UpdateDatabaseEventData>.SubscribeUsing(SetDatabaseUpdateStatus),
                CompositeEventBase<UpdateDatabaseEvent, UpdateDatabaseEventData>.UnsubscribeFrom);
        }
        #endregion

        #region Commands
        
        public bool IsDatabaseEnabled
        {
            get => _isDatabaseEnabled;
            set
            {
                _isDatabaseEnabled = value;
                OnPropertyChanged(nameof(IsDatabaseEnabled));
                // These two dependent property names are literal strings, so renaming those
                // properties means editing these strings too.
                OnPropertyChanged("IsRebuildRequiredWithDatabaseEnabledUpdate");
                OnPropertyChanged("IsBuildValid");
                UpdateDatabaseCommand.RaiseCanExecuteChanged();
            }
        }

        public DelegateCommand UpdateDatabaseCommand { get; set; }

        public bool RegenerateDatabase
        {
            get => _regenerateDatabase;
            set
            {
                _regenerateDatabase = value;
                OnPropertyChanged(nameof(RegenerateDatabase));
            }
        }

        public bool OptimizeDatabase { get; set; }

        /// <summary>
        /// Set true only in OnBuildDesign; it is cleared on build failure, on exceptions and by
        /// terminal status events.
        /// </summary>
        public bool IsUpdatingDatabase { get; private set; }

        public bool IsRegenerateDatabaseEnabled { get; set; }

        public bool IsDatabaseBuildSuccessful { get; set; }

        public DatabaseUpdateStatus DatabaseUpdateStatus { get; set; }

        void OnRunDesignException(Exception obj)
        {
        }

        /// <summary>
        /// Runs when the background build throws; clearing both flags lets CanUpdateDatabase allow
        /// another attempt once the command is re-queried.
        /// </summary>
        void OnBuildRunException(Exception obj)
        {
            IsDatabaseBuildSuccessful = false;
            IsUpdatingDatabase = false;
        }

        bool ShouldForceRegenerateDbCheckbox()
        {
            var lastGeneratedEnvironmentId = Settings.Current.UserSettings.LastGeneratedDatabaseEnvironmentId;

            // && binds tighter than ||, so this reads: no recorded id, or (an environment exists
            // and its Id differs).
            return lastGeneratedEnvironmentId == null || _currentDeploymentEnvironment != null && !Equals(_currentDeploymentEnvironment.Id, lastGeneratedEnvironmentId);
        }

        void OnConfirmRegenerateDatabaseResult(ConfirmationResult result)
        {
            // Any result other than Confirm does nothing. On Confirm the database directory is
            // cleared whether or not regenerate is ticked, and then the build starts.
            if (result.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                var projectDefinition = ProjectDefinition.Current;

                BuildService.Current.ClearDatabaseDirectory(projectDefinition);

                UpdateDatabase();
            }
        }

        /// <summary>
        /// Example: while a build is running, or when there is no default environment, the command
        /// is disabled.
        /// </summary>
        bool CanUpdateDatabase() => !IsUpdatingDatabase && _currentDeploymentEnvironment != null;

        void OnUpdateDatabase()
        {
            // Offline source control aborts before any confirmation, so nothing is cleared or
            // built.
            if (ProjectLocationService.Current.GetVersionControlConnectionStatus(ProjectDefinition.Current) == LocationAvailability.Offline)
            {
                ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "Update Database for a project in source control cannot be performed while Offline.", "To Update Database, please reconnect to source control.");
                return;
            }

            var prompt = "This action cannot be undone.";
            // With regenerate ticked, the prompt becomes "All instance data will be lost. This
            // action cannot be undone."
            if (RegenerateDatabase)
                prompt = $"All instance data will be lost. {prompt}";

            ConfirmationDialogService.Current.Show(ConfirmationType.YesNo, "Do you want to update the database?", prompt, OnConfirmRegenerateDatabaseResult);
        }

        void UpdateDatabase()
        {
            // An update already in progress is not restarted; OnBuildDesign resets
            // IsDatabaseBuildSuccessful before each build.
            if (!IsUpdatingDatabase)
            {
                // Three callbacks: the build step, the handler that inspects
                // IsDatabaseBuildSuccessful afterwards, and the handler that resets the flags if
                // the build throws.
                BackgroundTaskUtil.ExecuteAsync(OnBuildDesign, OnDatabaseBuildFinished, OnBuildRunException);
            }
        }
        #endregion

        void OnDatabaseBuildFinished()
        {
            // The success flag comes from OnBuildDesign. On failure OnBuildDesign has already set
            // Error, and the else branch repeats the reset and ends the wait cursor.
            if (IsDatabaseBuildSuccessful)
            {
                try
                {
                    // Queues the database update in a second background task; IsUpdatingDatabase
                    // stays true until a Complete, Error or Cancelled event arrives.
                    RunDesign();
                }
                catch (Exception ex)
                {
                    DatabaseUpdateStatus = DatabaseUpdateStatus.Error;
                    OnPropertyChanged(nameof(DatabaseUpdateStatus));

                    UpdateDatabaseCommand.RaiseCanExecuteChanged();

                    ExceptionLogger.LogException(ex, "error updating database");
                    IsDatabaseBuildSuccessful = false;
                    IsUpdatingDatabase = false;

                    WaitCursor.EndWait();

                    // Passes the failure on only after the status, flags and cursor have been
                    // reset.
                    throw;
                }
            }
            else
            {
                IsUpdatingDatabase = false;

                DatabaseUpdateStatus = DatabaseUpdateStatus.Error;
                OnPropertyChanged(nameof(DatabaseUpdateStatus));

                UpdateDatabaseCommand.RaiseCanExecuteChanged();

                WaitCursor.EndWait();
            }
        }

        void OnBuildDesign()
        {
            // The wait cursor started here is ended by the failure paths or by
            // SetDatabaseUpdateStatus.
            WaitCursor.StartWait();

            IsDatabaseBuildSuccessful = false;
            IsUpdatingDatabase = true;
            DatabaseUpdateStatus = DatabaseUpdateStatus.Begin;
            OnPropertyChanged(nameof(DatabaseUpdateStatus));
            UpdateDatabaseCommand.RaiseCanExecuteChanged();

            var errorsOccurred = new List<RenravelErrorDetail>();
            var renravelProject = new RenravelProject(ProjectDefinition.Current.GetLocalPath(), ProjectDefinition.Current);
            renravelProject.RenravelBuildEvent += (sender, args) => { };
            // Each reported error is collected for logging and clears both flags at once, but the
            // BuildDatabase return value then overwrites IsDatabaseBuildSuccessful.
            renravelProject.RenravelErrorEvent += (sender, args) =>
            {
                errorsOccurred.Add(args.ErrorDetail);
                IsDatabaseBuildSuccessful = false;
                IsUpdatingDatabase = false;
            };

            IsDatabaseBuildSuccessful = renravelProject.BuildDatabase();

            if (IsDatabaseBuildSuccessful == false)
            {
                var errorMessage = new StringBuilder();
                // Each pass appends one detail and logs the accumulated text, so three errors
                // produce log entries holding one, two and three details.
                foreach (var errorDetail in errorsOccurred)
                {
                    errorMessage.AppendLine(Convert.ToString(errorDetail));
                    ExceptionLogger.LogException(new ApplicationException(Convert.ToString(errorMessage)), "building database");
                }

                IsUpdatingDatabase = false;
                DatabaseUpdateStatus = DatabaseUpdateStatus.Error;
                OnPropertyChanged(nameof(DatabaseUpdateStatus));
                UpdateDatabaseCommand.RaiseCanExecuteChanged();

                WaitCursor.EndWait();
            }
        }

        /// <summary>
        /// The empty completion callback leaves finishing to the status events handled by
        /// SetDatabaseUpdateStatus.
        /// </summary>
        void RunDesign() => BackgroundTaskUtil.ExecuteAsync(ForceRunDesign, () => { }, OnRunDesignException);

        void ForceRunDesign()
        {
            // Passes the user's regenerate and optimize choices together with the inherited
            // OperatingContext.
            DataChangeExecutionService.Current.UpdateDatabase(RegenerateDatabase, OperatingContext, OptimizeDatabase);
        }

        void SetDatabaseUpdateStatus(UpdateDatabaseEventData statusDatum)
        {
            // A null payload is ignored without touching the cursor or the flags.
            if (statusDatum == null)
                return;

            DatabaseUpdateStatus = statusDatum.Status;
            OnPropertyChanged(nameof(DatabaseUpdateStatus));

            // Once the current environment matches the last generated one, the regenerate checkbox
            // is unlocked again.
            if (ShouldForceRegenerateDbCheckbox() == false)
            {
                IsRegenerateDatabaseEnabled = true;
                OnPropertyChanged(nameof(IsRegenerateDatabaseEnabled));
            }

            // Begin and any unlisted status only update the displayed status; Cancelled also
            // re-ticks regenerate, so the next update regenerates.
            switch (statusDatum.Status)
            {
                case DatabaseUpdateStatus.Complete:
                    IsUpdatingDatabase = false;
                    UpdateDatabaseCommand.RaiseCanExecuteChanged();
                    break;
                case DatabaseUpdateStatus.Error:
                    IsUpdatingDatabase = false;
                    UpdateDatabaseCommand.RaiseCanExecuteChanged();
                    break;
                case DatabaseUpdateStatus.Cancelled:
                    IsUpdatingDatabase = false;
                    RegenerateDatabase = true;
                    UpdateDatabaseCommand.RaiseCanExecuteChanged();
                    break;
            }

            // Reached for every non-null status, including Begin.
            WaitCursor.EndWait();
        }
    }

    #endregion
}

/*
 * Backs the environments list screen: it fills an observable list of view items from
 * DeploymentEnvironmentService, sorted by name, and exposes four Prism commands to add, edit, set
 * the default and delete environments. Add and edit open an environment editor in the dialog
 * region and subscribe to its committed changes so the list reloads. Set-default and delete first
 * refuse when a shared environment is involved and the project is not the latest version, then ask
 * for confirmation before calling the service. After each change LoadModel rebuilds the list so
 * default flags and URLs stay current.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common.Configuration;
using Renravel.Common.Extension;
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Deployment;
using MiriRa.Project;
using Prism.Commands;
using Prism.Regions;

namespace Renravel.UI.View.DeploymentEnvironments
{
    public class EnvironmentListEditorViewModel : ViewModelBase, IEnvironmentListEditorViewModel
    {
        /// <summary>
        /// The command fields are assigned in ConfigureCommands, and their setters are private, so
        /// the view can only read them.
        /// </summary>
        private DelegateCommand _addEnvironmentCommand;
        private DelegateCommand<DeploymentEnvironmentViewItem> _setDefaultEnvironmentCommand;
        private DelegateCommand<DeploymentEnvironmentViewItem> _editEnvironmentCommand;
        private DelegateCommand<DeploymentEnvironmentViewItem> _deleteEnvironmentCommand;
        /// <summary>
        /// Once created, the same collection instance is kept; LoadModel clears and refills it
        /// instead of replacing it.
        /// </summary>
        private ObservableCollection<DeploymentEnvironmentViewItem> _environments;

        public override string Title
            => "Environments";

        /// <summary>
        /// Reads the static current project on every access, so the version checks below test
        /// whichever project is current at that moment.
        /// </summary>
        public IProjectDefinition ProjectDefinition 
            => MiriRa.Project.ProjectDefinition.Current;

        public DelegateCommand AddEnvironmentCommand
        {
            get => _addEnvironmentCommand;
            private set
            {
                // Change notifications are raised only when a different command instance is
                // assigned.
                if (!Equals(_addEnvironmentCommand, value))
                {
                    OnPropertyChanging(nameof(AddEnvironmentCommand));
                    _addEnvironmentCommand = value;
                    OnPropertyChanged(nameof(AddEnvironmentCommand));
                }
            }
        }

        public DelegateCommand<DeploymentEnvironmentViewItem> SetDefaultEnvironmentCommand
        {
            get => _setDefaultEnvironmentCommand;
            private set
            {
                OnPropertyChanging(nameof(SetDefaultEnvironmentCommand));
                if (!Equals(SetDefaultEnvironmentCommand, value))
                {
                    _setDefaultEnvironmentCommand = value;
                    OnPropertyChanged(nameof(SetDefaultEnvironmentCommand));
                }
            }
        }

        public DelegateCommand<DeploymentEnvironmentViewItem> EditEnvironmentCommand
        {
            get => _editEnvironmentCommand;
            private set
            {
                OnPropertyChanging(nameof(EditEnvironmentCommand));
                if (!Equals(EditEnvironmentCommand, value))
                {
                    _editEnvironmentCommand = value;
                    OnPropertyChanged(nameof(EditEnvironmentCommand));
                }
            }
        }

        public DelegateCommand<DeploymentEnvironmentViewItem> DeleteEnvironmentCommand
        {
            get => _deleteEnvironmentCommand;
            private set
            {
                OnPropertyChanging(nameof(DeleteEnvironmentCommand));
                if (!Equals(DeleteEnvironmentCommand, value))
                {
                    _deleteEnvironmentCommand = value;
                    OnPropertyChanged(nameof(DeleteEnvironmentCommand));
                }
            }
        }


        /// <summary>
        /// Unlike the commands this setter is public; if another collection is assigned, later
        /// LoadModel calls refill that new instance.
        /// </summary>
        public ObservableCollection<DeploymentEnvironmentViewItem> Environments
        {
            get => _environments;
            set
            {
                OnPropertyChanging(nameof(Environments));
                if (!Equals(Environments, value))
                {
                    _environments = value;
                    OnPropertyChanged(nameof(Environments));
                }
            }
        }

        public EnvironmentListEditorViewModel(IEnvironmentListEditorView view)
            : base(view)
        {
        }

        /// <summary>
        /// Runs when the view is navigated to: base initialization comes first, then the list is
        /// filled from the service, so each visit shows fresh data.
        /// </summary>
        public override void InitializeModel(NavigationContext navigationContext)
        {
            base.InitializeModel(navigationContext);

            LoadModel();
        }

        /// <summary>
        /// No can-execute predicates are given, so Prism reports every command as executable; the
        /// three item commands receive the clicked DeploymentEnvironmentViewItem as their
        /// parameter.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();

            AddEnvironmentCommand = new DelegateCommand(AddEnvironment);
            EditEnvironmentCommand = new DelegateCommand<DeploymentEnvironmentViewItem>(EditEnvironment);
            SetDefaultEnvironmentCommand = new DelegateCommand<DeploymentEnvironmentViewItem>(SetDefaultEnvironment);
            DeleteEnvironmentCommand = new DelegateCommand<DeploymentEnvironmentViewItem>(DeleteEnvironment);
        }

        private void LoadModel()
        {
            // The first call creates the collection, and later calls empty the existing one so
            // bindings to it stay attached.
            if (Environments == null)
            {
                Environments = new ObservableCollection<DeploymentEnvironmentViewItem>();
            }
            else
            {
                Environments.Clear();
            }

            // Sorting is by Name, so environments named Test and Dev come out as Dev, then Test.
            // IsDefault and WebsiteUrl are computed per environment by the service, the URL for
            // the current OperatingContext. ToList builds every item before the collection is
            // touched.
            var environmentViewItems =
                DeploymentEnvironmentService
                    .Current
                    .RetrieveAllEnvironments()
                    .OrderBy(environment => environment.Name)
                    .Select(o => new DeploymentEnvironmentViewItem()
                    {
                        DeploymentType = o.DeploymentType,
                        Description = o.Description,
                        Id = o.Id,
                        IsDefault = DeploymentEnvironmentService.Current.IsDefaultEnvironment(o),
                        IsShared = o.IsShared,
                        Name = o.Name,
                        WebsiteUrl = DeploymentEnvironmentService.Current.RetrieveDefaultViewUrl(o, OperatingContext)
                    }).ToList();

            Environments.AddRange(environmentViewItems);
        }

        /// <summary>
        /// Attached to editor dialogs; any committed change reloads the whole list.
        /// </summary>
        private void DataEditor_ChangesCommitted(object sender, DataEditorEventArgs e)
        {
            LoadModel();
        }

        /// <summary>
        /// Parameters without an Id open the editor for a new environment in the dialog region.
        /// </summary>
        private void AddEnvironment()
        {
            var parameters = new EnvironmentEditorNavigationParameters();

            
            NavigationService.Current.NavigateTo<EnvironmentEditorNavigationParameters, IEnvironmentEditorViewModel>(
                RegionNames.DialogRegion,
                parameters,
                dataEditor =>
                {
                    // Subscribe and unsubscribe are built as a pair around this specific dialog
                    // editor and given to AutoCleanupAction together, so the handler that is
                    // attached is the same one that is removed.
                    void DataEditor_Subscribe()
                        => dataEditor.ChangesCommitted += DataEditor_ChangesCommitted;

                    void DataEditor_Unsubscribe()
                        => dataEditor.ChangesCommitted -= DataEditor_ChangesCommitted;

                    AutoCleanupAction(DataEditor_Subscribe, DataEditor_Unsubscribe);
                });
        }


        private void EditEnvironment(DeploymentEnvironmentViewItem deploymentEnvironmentViewItem)
        {

            // Only the Id of the clicked item is passed to the editor, not the view item itself.
            var parameters = new EnvironmentEditorNavigationParameters(deploymentEnvironmentViewItem.Id);

            NavigationService.Current.NavigateTo<EnvironmentEditorNavigationParameters, IEnvironmentEditorViewModel>(
                RegionNames.DialogRegion,
                parameters,
                dataEditor =>
                {
                    void DataEditor_Subscribe()
                        => dataEditor.ChangesCommitted += DataEditor_ChangesCommitted;

                    void DataEditor_Unsubscribe()
                        => dataEditor.ChangesCommitted -= DataEditor_ChangesCommitted;

                    AutoCleanupAction(DataEditor_Subscribe, DataEditor_Unsubscribe);
                });
        }

        private void SetDefaultEnvironment(DeploymentEnvironmentViewItem deploymentEnvironmentViewItem)
        {
            // Taken from the displayed list, so it reflects the state at the last LoadModel rather
            // than a fresh service query.
            var currentDefaultEnvironment = Environments.FirstOrDefault(environment => environment.IsDefault);

            var canUpdateEnvironment = true;

            // Blocks the change when either side is shared and the project is outdated. Example:
            // if the default is local Dev, the target is shared Staging and the project is behind,
            // an alert is shown and nothing changes. If both are local, the version is not
            // checked.
            if ( (currentDefaultEnvironment?.IsShared == true || deploymentEnvironmentViewItem.IsShared) &&    //  at least one environment is a shared environment
                !ProjectLocationService.Current.IsLatestVersion(ProjectDefinition))                         //  and the project is not the latest version
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Alert,
                    "The environment cannot be updated.",
                    "The project is not the latest version. Sync this project and try again."
                );

                canUpdateEnvironment = false;
            }

            if (canUpdateEnvironment)
            {
                // With an existing default the user must confirm, because project settings change.
                // With no default, the new one is set at once without a prompt.
                if (currentDefaultEnvironment != null)
                {
                    var message = new List<string>
                    {
                        "Changing the default would update your project settings.",
                        "Regenerating the database would be required."
                    };
                    ConfirmationDialogService.Current.Show(
                        ConfirmationType.Warning,
                        "Are you sure you want to change the default environment?",
                        message,
                        confirmationResult =>
                        {
                            // Any result other than Confirm leaves the default untouched.
                            if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                            {
                                // The update goes through Dispatcher.ExecAction rather than
                                // running directly inside the dialog callback.
                                Dispatcher.ExecAction(() =>
                                {
                                    SetDefaultEnvironment_();
                                });
                            }
                        },
                        false);
                }
                else
                {
                    SetDefaultEnvironment_();
                }
            }
            
            // Looks the environment up again by Id; if it no longer exists, nothing is set and the
            // list is not reloaded.
            void SetDefaultEnvironment_()
            {
                var environmentToSetAsDefault = DeploymentEnvironmentService.Current.FindById(deploymentEnvironmentViewItem.Id);
                if (environmentToSetAsDefault != null)
                {
                    DeploymentEnvironmentService.Current.SetDefaultEnvironment(environmentToSetAsDefault);
                    LoadModel();
                }
            }
        }

        private void DeleteEnvironment(DeploymentEnvironmentViewItem deploymentEnvironmentViewItem)
        {
            // An Id the service cannot find ends the command quietly, with no dialog.
            var environment = DeploymentEnvironmentService.Current.FindById(deploymentEnvironmentViewItem.Id);
            if (environment != null)
            {
                bool canDelete = true;
                // Only shared environments require the latest project version; local ones skip
                // this check.
                if (environment.IsShared && !ProjectLocationService.Current.IsLatestVersion(ProjectDefinition))
                {
                    ConfirmationDialogService.Current.Show(
                        ConfirmationType.Alert,
                        "The environment cannot be deleted.",
                        "The project is not the latest version. Sync this project and try again."
                    );
                    canDelete = false;
                }

                if (canDelete)
                {
                    ConfirmationDialogService.Current.Show(
                        ConfirmationType.Warning,
                        "Are you sure you want to delete the environment?",
                        "This cannot be undone.",
                        confirmationResult =>
                        {
                            // Any result other than Confirm keeps the environment.
                            if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
                            {
                                Dispatcher.ExecAction(
                                    () =>
                                    {
                                        DeleteEnvironmentAndUpdateDisplay(environment);
                                    });
                            }

                        });
                }
            }
        }

        private void DeleteEnvironmentAndUpdateDisplay(DeploymentEnvironment environment)
        {
            // The project is passed along with the environment, and a false result shows an alert
            // instead of throwing.
            if (!DeploymentEnvironmentService.Current.TryDeleteEnvironment(environment, ProjectDefinition))
            {
                ConfirmationDialogService.Current.Show(
                    ConfirmationType.Alert,
                    "The environment could not be deleted.",
                    "Updating the project failed."
                );
            }

            // The reload runs after both success and failure, so the list matches the service
            // either way.
            LoadModel();
        }
    }
}

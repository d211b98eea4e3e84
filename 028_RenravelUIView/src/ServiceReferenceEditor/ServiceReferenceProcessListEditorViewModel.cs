/*
 * Base view model for the list of behaviors, the process definitions, of a service reference under
 * edit. Derived classes supply the data and actions through abstract hooks: a last-change
 * timestamp, the process list, and the add, edit and delete operations. SynchronizeData reloads
 * Behaviors only when that timestamp has grown past the value stored at the previous reload, then
 * re-queries whether adding is allowed. ConfigureCommands has to run before SynchronizeData,
 * because the latter calls RaiseCanExecuteChanged on AddBehaviorCommand. Deletion asks for
 * confirmation for local file system projects or behaviors with pending version control changes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;
using Renravel.Infrastructure.UserInterface;
using MiriRa;
using MiriRa.Common;
using MiriRa.WebService;
using Renravel.UI.Common.UserControls;
using Renravel.UI.View.ServiceProcessExplorer;
using Renravel.Infrastructure;
using MiriRa.Project;
using Renravel.Dal.Interface;
using Prism.Commands;
using Renravel.Common.Extension;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public abstract class ServiceReferenceProcessListEditorViewModel<TModelDefinition, TProcessDefinition>
        : ModelEditorComponentViewModel<TModelDefinition>, IServiceReferenceProcessListEditorViewModel<TModelDefinition>
        where TModelDefinition : class, IServiceReferenceDefinition
        where TProcessDefinition : class, IServiceProcessDefinition
    {
        /// <summary>
        /// Starts at zero, so the first sync loads data only if the derived class reports a
        /// timestamp above zero.
        /// </summary>
        private long lastProcessUpdateTimestamp;
        private DelegateCommand addBehaviorCommand;
        private DelegateCommand<IServiceProcessDefinition> deleteCommand;
        private DelegateCommand<IServiceProcessDefinition> editBehaviorCommand;
        private DelegateCommand<IServiceProcessDefinition> processCallGraphCommand;
        private ObservableCollection<IModelDefinition> behaviors;

        public ServiceReferenceProcessListEditorViewModel(IServiceReferenceProcessListEditorView view)
            : base(view)
        {
        }

        public DelegateCommand AddBehaviorCommand
        {
            get => addBehaviorCommand;
            // Raises PropertyChanging and PropertyChanged only when the value differs, by
            // reference or by Equals.
            set
            {
                if (ReferenceEquals(addBehaviorCommand, value))
                {
                    return;
                }

                if (Equals(addBehaviorCommand, value))
                {
                    return;
                }

                OnPropertyChanging();
                addBehaviorCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IServiceProcessDefinition> DeleteCommand
        {
            get => deleteCommand;
            // Unlike AddBehaviorCommand, this setter raises PropertyChanging before comparing, so
            // a changing notification is sent even when the value is equal and no PropertyChanged
            // follows. The same pattern holds for the setters below.
            set
            {
                OnPropertyChanging();

                if (Equals(deleteCommand, value))
                {
                    return;
                }

                deleteCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IServiceProcessDefinition> EditBehaviorCommand
        {
            get => editBehaviorCommand;
            set
            {
                OnPropertyChanging();

                if (Equals(editBehaviorCommand, value))
                {
                    return;
                }

                editBehaviorCommand = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand<IServiceProcessDefinition> ProcessCallGraphCommand
        {
            get => processCallGraphCommand;
            set
            {
                OnPropertyChanging();

                if (Equals(processCallGraphCommand, value))
                {
                    return;
                }

                processCallGraphCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Items are typed as IModelDefinition even though UpdateBehaviors fills the list from
        /// TProcessDefinition results.
        /// </summary>
        public ObservableCollection<IModelDefinition> Behaviors
        {
            get => behaviors;
            set
            {
                OnPropertyChanging();

                if (Equals(behaviors, value))
                {
                    return;
                }

                behaviors = value;
                OnPropertyChanged();
            }
        }

        protected abstract long DetermineLastProcessUpdateTimestamp();
        protected abstract IList<TProcessDefinition> RetrieveServiceProcesses();
        protected abstract void ExecuteAddBehaviorCommand();

        /// <summary>
        /// Add and delete are gated by their CanExecute methods. Edit and call-graph get no
        /// can-execute predicate here, so they stay enabled.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            AddBehaviorCommand = new DelegateCommand(() => ExecuteAddBehaviorCommand(), CanExecuteAddBehaviorCommand);
            DeleteCommand = new DelegateCommand<IServiceProcessDefinition>(serviceProcessDefinition
                => DeleteServiceBehavior(serviceProcessDefinition),
                CanExecuteDeleteBehaviorCommand);
            EditBehaviorCommand = new DelegateCommand<IServiceProcessDefinition>(ExecuteEditBehaviorCommand);
            ProcessCallGraphCommand = new DelegateCommand<IServiceProcessDefinition>(serviceProcessDefinition =>
                ExecuteProcessCallGraphCommand(serviceProcessDefinition));
        }

        protected override void SynchronizeData()
        {
            // IsInitializing stays true across the reload and the can-execute refresh, then is
            // cleared.
            IsInitializing = true;
            UpdateBehaviors();
            // Re-queries CanExecuteAddBehaviorCommand so the add command reflects the current lock
            // state, save state and service addresses.
            AddBehaviorCommand.RaiseCanExecuteChanged();
            IsInitializing = false;
        }

        protected virtual bool CanExecuteAddBehaviorCommand()
        {
            // The null checks come first, so the && chain never dereferences a missing editor or
            // model. Adding also needs at least one service address, an unlocked editor and a
            // source that has been saved at least once.
            return SourceEditor != null && ModelDefinition != null
                                        && ModelDefinition.ServiceAddresses.IsNotEmpty()
                                        && !SourceEditor.IsLocked && !SourceEditor.HasNeverBeenSaved;
        }

        protected virtual bool CanExecuteDeleteBehaviorCommand(IModelDefinition serviceProcessDefinition)
        {
            // The definition passed in is not inspected; deletion is allowed whenever the source
            // editor is not locked.
            return SourceEditor.IsLocked == false;
        }

        protected abstract void PerformDeleteServiceBehavior(TProcessDefinition serviceProcessDefinition);
        protected abstract void ExecuteEditBehaviorCommand(IServiceProcessDefinition serviceProcessDefinition);

        protected void UpdateBehaviors()
        {
            // Example: with 100 stored and 120 reported, the list reloads; with 120 against 120,
            // the current list is kept.
            if (lastProcessUpdateTimestamp < DetermineLastProcessUpdateTimestamp())
            {
                if (Behaviors != null)
                {
                    // Clearing keeps the existing collection instance, so no Behaviors property
                    // change is raised. A new collection is created only when none exists yet.
                    Behaviors.Clear();
                }
                else
                {
                    Behaviors = new ObservableCollection<IModelDefinition>();
                }

                IList<TProcessDefinition> serviceProcesses = RetrieveServiceProcesses();

                if (serviceProcesses.Any())
                {
                    Behaviors.AddRange(serviceProcesses);
                }

                // The timestamp is queried again after loading and stored, so the next sync
                // reloads only if the reported value rises above this one.
                lastProcessUpdateTimestamp = DetermineLastProcessUpdateTimestamp();
            }
        }

        private void DeleteServiceBehavior(IServiceProcessDefinition serviceProcessDefinition)
        {
            // The version control status of this behavior decides, together with the project
            // location, whether confirmation is needed.
            Renravel.Dal.Interface.VersionControlStatusInfo projectVersioningInfo =
                ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current,
                    serviceProcessDefinition);

            bool hasPendingChanges = projectVersioningInfo.VersionControlStatus.HasFlag(VersionControlStatus.Pending);

            // Confirmation is asked for local file system projects or when changes are pending.
            // The detail text mentions pending changes whenever there are any, even for a local
            // project.
            if (ProjectDefinition.Current.LocationDco.LocationType == Renravel.Common.Configuration.LocationType.LocalFileSystem ||
                hasPendingChanges)
                ConfirmationDialogService.Current.Show(Infrastructure.UserInterface.ConfirmationType.YesNo,
                    "Are you sure you want to delete this behavior?",
                    hasPendingChanges
                        ? "This behavior has pending changes which will be lost."
                        : "Deleting a behavior in a local project cannot be undone.",
                    confirmationResult =>
                    {
                        if (confirmationResult.ConfirmationResultType ==
                            ConfirmationResultType.Confirm)
                        {
                            // Runs only on Confirm, passed through Dispatcher.ExecAction. Any
                            // other dialog result leaves the behavior in place.
                            Dispatcher.ExecAction(() => PerformDeleteServiceBehavior(serviceProcessDefinition as TProcessDefinition));
                        }
                    });
            else
            {
                // The as cast hands null to PerformDeleteServiceBehavior when the item is not a
                // TProcessDefinition.
                PerformDeleteServiceBehavior(serviceProcessDefinition as TProcessDefinition);
            }
        }

        private void ExecuteProcessCallGraphCommand(IServiceProcessDefinition serviceProcessDefinition)
        {
            // Opens the process explorer for this behavior's Id in the primary workspace region.
            NavigationService.Current.NavigateTo<ServiceProcessExplorerNavigationParameters,
                IServiceProcessExplorerViewModel>(RegionNames.PrimaryWorkSpace,
                new ServiceProcessExplorerNavigationParameters(serviceProcessDefinition.Id));
        }
    }
}

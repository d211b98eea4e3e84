/*
 * Drives a synchronization screen for the current project: it lists pending changes, lets the user
 * include or exclude each one, and then pulls from the server, checks the included changes in, or
 * undoes them. Pending changes come from the project definition service, and merged batches come
 * from the batch change management service. Batch items are listed first, each holding its member
 * models, followed by standalone model changes that no listed batch covers. Property-changed
 * handlers on the items keep overlapping batches in step and refresh the commands and the
 * select-all caption. Check-in and undo rebuild their targets from the IsIncluded flags on each
 * access, and for local projects sync, check-in and undo also update the change history.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Prism.Commands;
using Renravel.Dal.Interface;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure;
using Renravel.Infrastructure.UserInterface;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Change;
using MiriRa.Entity;
using MiriRa.View;
using MiriRa.Project;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Region;
using Renravel.Infrastructure.Navigation;

namespace Renravel.UI.View.Synchronization
{
    /// <summary>
    /// Provides a view model for displaying and manipulating user synchronization information.
    /// </summary>
    public class SynchronizationViewModel : ViewModelBase, ISynchronizationViewModel
    {
        /// <summary>
        /// Supplies the pending-change query and carries out Synchronize, CheckIn and Undo for
        /// ProjectDefinition.Current; it is injected once in the constructor and never replaced.
        /// </summary>
        private readonly IProjectDefinitionService projectDefinitionService;
        private DelegateCommand synchronizeCommand;
        private DelegateCommand undoChangesCommand;
        private DelegateCommand selectAllCommand;
        private DelegateCommand<PendingChangeViewItem> navigateToModelCommand;
        private DelegateCommand<PendingChangeViewItem> expandBatchCommand;
        /// <summary>
        /// Backing field for IsSyncUpModeSelected: false means a sync down from the server, true
        /// means checking in the included pending changes.
        /// </summary>
        private bool continuousIntegrationModeSelected;
        private bool syncDetailsAvailable;
        private DateTime lastSyncDownTimeStamp;
        private bool projectArtifactsUpdated;
        private ObservableCollection<PendingChangeViewItem> pendingChanges;
        private ObservableCollection<PendingChangeViewItem> synchronizedFiles;
        private string comment;

        /// <summary>
        /// Gets the synchronize command.
        /// </summary>
        public DelegateCommand SynchronizeCommand
        {
            get { return synchronizeCommand; }
            set
            {
                // Equals compares the command instances, so assigning the same command again
                // raises no change notifications.
                if (Equals(synchronizeCommand, value))
                {
                    return;
                }
                OnPropertyChanging();
                synchronizeCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the undo changes command.
        /// </summary>
        public DelegateCommand UndoChangesCommand
        {
            get { return undoChangesCommand; }
            set
            {
                if (Equals(undoChangesCommand, value))
                {
                    return;
                }
                OnPropertyChanging();
                undoChangesCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the select all command.
        /// </summary>
        public DelegateCommand SelectAllCommand
        {
            get { return selectAllCommand; }
            set
            {
                if (Equals(selectAllCommand, value))
                {
                    return;
                }
                OnPropertyChanging();
                selectAllCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the navigate to model command.
        /// </summary>
        public DelegateCommand<PendingChangeViewItem> NavigateToModelCommand
        {
            get { return navigateToModelCommand; }
            set
            {
                OnPropertyChanging();
                if (Equals(NavigateToModelCommand, value))
                {
                    return;
                }
                navigateToModelCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the expand batch command.
        /// </summary>
        /// <remarks>
        /// Toggles whether the batch change is expanded.
        /// </remarks>
        public DelegateCommand<PendingChangeViewItem> ExpandBatchCommand
        {
            get
            {
                return expandBatchCommand;
            }

            private set
            {
                OnPropertyChanging();
                if (Equals(expandBatchCommand, value))
                {
                    return;
                }
                expandBatchCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the auto select button text.
        /// </summary>
        /// <value>
        /// The auto select button text.
        /// </value>
        public string AutoSelectButtonText
        {
            get
            {
                // IsAllChangesSelected uses All, which is true for an empty sequence, so with no
                // pending changes the caption reads "Unselect All".
                return IsAllChangesSelected() ? "Unselect All" : "Select All";
            }
        }

        /// <summary>
        /// Gets a value indicating whether sync up mode is selected.
        /// </summary>
        public bool IsSyncUpModeSelected
        {
            get
            {
                return continuousIntegrationModeSelected;
            }

            set
            {
                if (continuousIntegrationModeSelected == value)
                {
                    return;
                }
                OnPropertyChanging();
                continuousIntegrationModeSelected = value;
                OnPropertyChanged();
                // CanSynchronizeProject reads this flag, so bound buttons must re-query the
                // command whenever the mode flips. In the constructor the initial false equals the
                // field default, so the setter returns before reaching this line.
                SynchronizeCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether synchronization details are available.
        /// </summary>
        public bool SyncDetailsAvailable
        {
            get
            {
                return syncDetailsAvailable;
            }

            set
            {
                if (syncDetailsAvailable == value)
                {
                    return;
                }
                OnPropertyChanging();
                syncDetailsAvailable = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the last sync down time stamp.
        /// </summary>
        public DateTime LastSyncDownTimeStamp
        {
            get
            {
                return lastSyncDownTimeStamp;
            }

            set
            {
                // DateTime.Equals compares tick values, so a timestamp that differs only in Kind
                // counts as unchanged.
                if (DateTime.Equals(lastSyncDownTimeStamp, value))
                {
                    return;
                }
                OnPropertyChanging();
                lastSyncDownTimeStamp = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets a value indicating whether project artifacts have updated.
        /// </summary>
        public bool ProjectArtifactsUpdated
        {
            get
            {
                return projectArtifactsUpdated;
            }

            set
            {
                if (projectArtifactsUpdated == value)
                {
                    return;
                }
                OnPropertyChanging();
                projectArtifactsUpdated = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the collection of pending workspace changes.
        /// </summary>
        public ObservableCollection<PendingChangeViewItem> PendingChanges
        {
            get
            {
                return pendingChanges;
            }

            private set
            {
                // AutoSelectButtonText and the two Included lists are computed from this
                // collection, so their change notifications are raised together with this
                // property's own.
                OnPropertyChanging(nameof(AutoSelectButtonText));
                OnPropertyChanging(nameof(IncludedModelChangeComponents));
                OnPropertyChanging(nameof(IncludedBatchChangeFiles));
                OnPropertyChanging();
                if (Equals(pendingChanges, value))
                {
                    return;
                }
                pendingChanges = value;
                OnPropertyChanged(nameof(AutoSelectButtonText));
                OnPropertyChanged(nameof(IncludedModelChangeComponents));
                OnPropertyChanged(nameof(IncludedBatchChangeFiles));
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the collection of files which have just been synchronized.
        /// </summary>
        public ObservableCollection<PendingChangeViewItem> SynchronizedFiles
        {
            get
            {
                return synchronizedFiles;
            }

            private set
            {
                OnPropertyChanging();
                if (Equals(synchronizedFiles, value))
                {
                    return;
                }
                synchronizedFiles = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the comment for the checkin.
        /// </summary>
        public string Comment
        {
            get
            {
                return comment;
            }

            set
            {
                // The comparison is ordinal and treats two nulls as equal, so clearing an already
                // null comment raises nothing.
                if (string.Equals(comment, value, StringComparison.Ordinal))
                {
                    return;
                }
                OnPropertyChanging();
                comment = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets the collection of included change components.
        /// </summary>
        private List<IEditableComponent> IncludedModelChangeComponents
        {
            get
            {
                // The list is rebuilt on every access and reflects the current IsIncluded flags.
                // Included items whose EditableComponent is null are left out.
                return PendingChanges
                    .Where(pendingChange => pendingChange.IsIncluded && pendingChange.EditableComponent != null)
                    .Select(pendingChange => pendingChange.EditableComponent).ToList();
            }
        }

        /// <summary>
        /// Gets the collection of file names of included batch change files.
        /// </summary>
        private List<string> IncludedBatchChangeFiles
        {
            get
            {
                // Flattens the file paths of every included batch item. There is no Distinct, so
                // two included batches that share a file each contribute that path.
                return PendingChanges
                    .OfType<BatchPendingChangeViewItem>()
                    .Where(pendingChange => pendingChange.IsIncluded)
                    .SelectMany(change => change.BatchChangeDco.Files.Select(file => file.FilePath)).ToList();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SynchronizationViewModel"/> class.
        /// </summary>
        /// <param name="view">The parent view.</param>
        /// <param name="projectDefinitionService">The project file service used to provide business intelligence.</param>
        public SynchronizationViewModel(ISynchronizationView view, IProjectDefinitionService projectDefinitionService) : base(view)
        {
            // The service is stored before the load calls below, because both of them query it.
            this.projectDefinitionService = projectDefinitionService;

            IsSyncUpModeSelected = false;
            // Both collections must exist before loading, because LoadSynchronizedFileCollection
            // and LoadPendingChanges clear and fill these instances instead of replacing them.
            PendingChanges = new ObservableCollection<PendingChangeViewItem>();
            SynchronizedFiles = new ObservableCollection<PendingChangeViewItem>();
            // Shows the result of the last logged sync, if any, before the user does anything.
            LoadSynchronizedFileCollection();
            LoadPendingChanges();
        }

        /// <summary>
        /// Configures the commands.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            // The CanExecute delegates read PendingChanges and the mode flag, so the handlers
            // below call RaiseCanExecuteChanged whenever those inputs change.
            SynchronizeCommand = new DelegateCommand(SynchronizeProject, CanSynchronizeProject);
            SelectAllCommand = new DelegateCommand(SelectAll, CanSelectAll);
            UndoChangesCommand = new DelegateCommand(UndoChanges, CanUndoChanges);
            // Neither per-item command has a CanExecute delegate, so both are always enabled.
            NavigateToModelCommand = new DelegateCommand<PendingChangeViewItem>(NavigateToModel);
            ExpandBatchCommand = new DelegateCommand<PendingChangeViewItem>(ExpandBatch);
        }

        /// <summary>
        /// Handles the result of the UndoChanges operation.
        /// </summary>
        /// <param name="confirmationResult">The result of the confirmation.</param>
        protected void HandleUndoChangesResult(ConfirmationResult confirmationResult)
        {
            // Only an explicit Confirm undoes anything; any other result leaves the project and
            // the list untouched.
            if (confirmationResult.ConfirmationResultType == ConfirmationResultType.Confirm)
            {
                // Disposing the wait handle at the end of the block restores the normal cursor,
                // even if an undo step throws.
                using (WaitCursor.StartWait())
                {
                    // Both undo steps read the IsIncluded flags, so they run before
                    // LoadPendingChanges rebuilds the list.
                    UpdateModelDefinitions();
                    UpdateBatchDefinitions();

                    RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace);
                }
                // Rebuilds the list from the service after the undo, and then refreshes all three
                // commands against the new contents.
                LoadPendingChanges();
                UpdateButtonState();
            }
        }

        /// <summary>
        /// Handles the undo of the model changes.
        /// </summary>
        private void UpdateModelDefinitions()
        {
            // Every access to IncludedModelChangeComponents rebuilds the list, so each use in this
            // method works on its own new list taken from the same selection.
            if (IncludedModelChangeComponents.Any())
            {
                var editableComponents = IncludedModelChangeComponents;
                var entityDefinitions = new List<IEntityDefinition>();
                // An item is cloned only if its ModelType is Entity and it also implements
                // IEntityDefinition. The clones are taken before Undo runs below, so the history
                // receives copies made before the undo.
                foreach (var definition in editableComponents.Where(editableComponent => editableComponent.ModelType == ModelType.Entity).OfType<IEntityDefinition>())
                {
                    entityDefinitions.Add((IEntityDefinition)definition.Clone());
                }

                var viewDefinitions = new List<IViewDefinition>();
                foreach (var definition in editableComponents.Where(editableComponent => editableComponent.ModelType == ModelType.View).OfType<IViewDefinition>())
                {
                    viewDefinitions.Add((IViewDefinition)definition.Clone());
                }

                var viewElementPackDefinitions = new List<IViewElementPackDefinition>();
                foreach (var definition in editableComponents.Where(editableComponent => editableComponent.ModelType == ModelType.ViewElementPack).OfType<IViewElementPackDefinition>())
                {
                    viewElementPackDefinitions.Add((IViewElementPackDefinition)definition.Clone());
                }

                // Reverts the included model components in the project definition.
                projectDefinitionService.Undo(ProjectDefinition.Current, IncludedModelChangeComponents);

                // The change history is only maintained for local projects, so other project types
                // skip the history rollback.
                if (ProjectDefinition.Current.ProjectType == ProjectType.Local)
                {
                    ChangeHistoryService.Current.UndoLocalChanges(
                        entityDefinitions,
                        OperatingContext,
                        ProjectDefinition.Current.ImplementationLibrary.LibraryDco,
                        viewDefinitions,
                        viewElementPackDefinitions);
                }
            }
        }

        /// <summary>
        /// Handles the undo of the batch changes.
        /// </summary>
        private void UpdateBatchDefinitions()
        {
            if (IncludedBatchChangeFiles.Any())
            {
                // Turns the included batch file paths into the matching pending components. A path
                // with no matching pending component inside a batch is dropped.
                var editableComponents = GetIncludedBatchChangeComponents(IncludedBatchChangeFiles);
                var entityDefinitions = new List<IEntityDefinition>();
                foreach (var definition in editableComponents.Where(editableComponent => editableComponent.ModelType == ModelType.Entity).OfType<IEntityDefinition>())
                {
                    entityDefinitions.Add((IEntityDefinition)definition.Clone());
                }

                var viewDefinitions = new List<IViewDefinition>();
                foreach (var definition in editableComponents.Where(editableComponent => editableComponent.ModelType == ModelType.View).OfType<IViewDefinition>())
                {
                    viewDefinitions.Add((IViewDefinition)definition.Clone());
                }

                var viewElementPackDefinitions = new List<IViewElementPackDefinition>();
                foreach (var definition in editableComponents.Where(editableComponent => editableComponent.ModelType == ModelType.ViewElementPack).OfType<IViewElementPackDefinition>())
                {
                    viewElementPackDefinitions.Add((IViewElementPackDefinition)definition.Clone());
                }

                // This Undo overload takes file paths rather than components, and covers every
                // file of each included batch.
                projectDefinitionService.Undo(ProjectDefinition.Current, IncludedBatchChangeFiles);

                if (ProjectDefinition.Current.ProjectType == ProjectType.Local)
                {
                    ChangeHistoryService.Current.UndoLocalChanges(
                        entityDefinitions,
                        OperatingContext,
                        ProjectDefinition.Current.ImplementationLibrary.LibraryDco,
                        viewDefinitions,
                        viewElementPackDefinitions);
                }
            }
        }

        /// <summary>
        /// Loads all changed components, including those in batch changes.
        /// </summary>
        private void LoadPendingChanges()
        {
            // The list is rebuilt from scratch on every load, so stale items and their
            // subscriptions are not reused.
            PendingChanges.Clear();
            // Materialized once because the loop below searches it many times.
            var changes = projectDefinitionService.GetComponentsWithPendingChanges(ProjectDefinition.Current).ToList();
            var batchChange = new List<BatchPendingChangeViewItem>();
            foreach (BatchChangeDco batchChangeDco in BatchChangeManagementService.Current.GetMergedBatches())
            {
                // Batches with an owner model are shown under that owner and list their other
                // files as children; batches without an owner are shown from their data object
                // alone.
                if (batchChangeDco.OwnerModelId != null)
                {
                    // If the owner model has no pending change, the batch is not listed at all.
                    var editedComponent = changes.FirstOrDefault(change => change.EditableComponent.Id == batchChangeDco.OwnerModelId);

                    // A View batch whose owner is pending deletion is skipped. For example, a View
                    // batch whose owner change is Delete is dropped, but an Entity batch with a
                    // deleted owner is kept.
                    if (editedComponent != null && (batchChangeDco.BatchType != BatchType.View || editedComponent.ChangeType != ComponentChangeType.Delete))
                    {
                        var batchContainedModels = new List<PendingChangeViewItem>();
                        foreach (BatchFileDco fileDco in batchChangeDco.Files)
                        {
                            // First throws InvalidOperationException if a batch file has no
                            // pending change with the same persistence path.
                            EditedComponent currentChild = changes.First(change => change.EditableComponent.PersistencePathDetails.GetPersistencePath() == fileDco.FilePath);

                            // The owner is left out of the children because the batch item itself
                            // stands for it.
                            if (currentChild.EditableComponent.Id != editedComponent.EditableComponent.Id)
                            {
                                PendingChangeViewItem childCopy = new PendingChangeViewItem(currentChild.ChangeType, currentChild.EditableComponent);
                                batchContainedModels.Add(childCopy);
                            }
                        }

                        // Children are sorted by display name, and BatchChange_PropertyChanged is
                        // handed to the batch item so that inclusion changes can spread to
                        // overlapping batches.
                        BatchPendingChangeViewItem batchChild = new BatchPendingChangeViewItem(batchChangeDco, batchContainedModels.OrderBy(currentChild => currentChild.EditableComponent.DisplayName), BatchChange_PropertyChanged, editedComponent.EditableComponent);
                        // The subscription is registered through AutoCleanupAction together with
                        // its matching unsubscribe.
                        AutoCleanupAction(() =>
                        {
                            batchChild.PropertyChanged += PendingChange_PropertyChanged;
                        }, () =>
                        {
                            batchChild.PropertyChanged -= PendingChange_PropertyChanged;
                        });
                        batchChange.Add(batchChild);
                    }
                }
                else
                {
                    // Ownerless batches use the two-argument constructor and have no child list.
                    BatchPendingChangeViewItem newBatchChildCopy = new BatchPendingChangeViewItem(batchChangeDco, BatchChange_PropertyChanged);
                    AutoCleanupAction(() =>
                    {
                        newBatchChildCopy.PropertyChanged += PendingChange_PropertyChanged;
                    }, () =>
                    {
                        newBatchChildCopy.PropertyChanged -= PendingChange_PropertyChanged;
                    });
                    batchChange.Add(newBatchChildCopy);
                }
            }

            var modelChanges = new List<PendingChangeViewItem>();
            // Keeps only changes whose persistence path lies in none of the listed batches, sorted
            // by display name. Files of batches that were skipped above are not covered by any
            // listed batch, so they appear here as standalone changes.
            foreach (EditedComponent editedModel in changes.Where(change => batchChange.All(batch => !batch.BatchChangeDco.Contains(change.EditableComponent.PersistencePathDetails.GetPersistencePath()))).OrderBy(component => component.EditableComponent.DisplayName))
            {
                PendingChangeViewItem pendingModelChangeViewItem = new PendingChangeViewItem(editedModel.ChangeType, editedModel.EditableComponent);
                AutoCleanupAction(() =>
                {
                    pendingModelChangeViewItem.PropertyChanged += PendingChange_PropertyChanged;
                }, () =>
                {
                    pendingModelChangeViewItem.PropertyChanged -= PendingChange_PropertyChanged;
                });
                modelChanges.Add(pendingModelChangeViewItem);
            }

            // Batch items go first and standalone model changes follow, each group in the order
            // built above.
            PendingChanges.AddRange(batchChange);
            PendingChanges.AddRange(modelChanges);
        }

        /// <summary>
        /// Determines whether the model is within a batch change.
        /// </summary>
        /// <param name="editableComponent">The model change.</param>
        /// <returns>If the model is in a batch change.</returns>
        private bool IsModelInBatchChange(IEditableComponent editableComponent)
        {
            // A component with no persistence path details cannot match a batch path, so it counts
            // as not batched.
            if (editableComponent.PersistencePathDetails != null)
            {
                var path = editableComponent.PersistencePathDetails.GetPersistencePath();
                // Checks against BatchChanges, not against the merged batches that
                // LoadPendingChanges lists.
                return BatchChangeManagementService.Current.BatchChanges.Any(batch => batch.Contains(path));
            }
            return false;
        }

        /// <summary>
        /// Updates the selection text and command states when a change is included/excluded.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void PendingChange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only inclusion affects the caption and the command states, so all other property
            // changes are ignored.
            if (e.PropertyName == nameof(PendingChangeViewItem.IsIncluded))
            {
                OnPropertyChanged(nameof(AutoSelectButtonText));
                SynchronizeCommand.RaiseCanExecuteChanged();
                UndoChangesCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Find any changes of dependent files and update the display when they're included/excluded.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void BatchChange_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PendingChangeViewItem.IsIncluded))
            {
                // The cast assumes the sender is a batch item, which holds for the batch items
                // that LoadPendingChanges creates with this handler.
                var changedChild = (BatchPendingChangeViewItem)sender;
                // Includes or excludes every other batch that overlaps the sender. For example, if
                // batches A and B share a file and A is excluded, B is set to excluded; B's own
                // change then reaches batches that overlap B. The IsIncluded inequality check ends
                // the chain once all linked batches agree.
                foreach (var child in PendingChanges.OfType<BatchPendingChangeViewItem>().Where(batch => batch.Id != changedChild.Id
                                                                                                         && batch.IsIncluded != changedChild.IsIncluded
                                                                                                         && batch.IntersectsWith(changedChild.BatchChangeDco)))
                {
                    child.IsIncluded = changedChild.IsIncluded;
                }
            }
        }

        /// <summary>
        /// Pushes the local project files to the Renravel synchronization server and
        /// brings the local project up to date with what is stored in the Renravel server.
        /// </summary>
        private void Synchronize()
        {
            // Batch files are checked in before the loose model changes, and the list is reloaded
            // afterwards so that checked-in items disappear.
            using (WaitCursor.StartWait())
            {
                PerformBatchChange();
                PerformCheckin();
                LoadPendingChanges();

                RegionService.Current.UpdateSourceControlStatus(RegionNames.PrimaryWorkSpace);
                // Clears the comment even if only batches were checked in, since PerformCheckin
                // clears it only when it ran.
                Comment = null;
            }
        }

        /// <summary>
        /// Perform a checkin process for all the changes.
        /// </summary>
        private void PerformCheckin()
        {
            // Nothing happens unless at least one included item has an EditableComponent.
            if (IncludedModelChangeComponents.Any())
            {
                // This is a new list, so adding the local change log below does not touch
                // PendingChanges.
                var temporaryProjectData = IncludedModelChangeComponents;

                if (ProjectDefinition.Current.ProjectType == ProjectType.Local)
                {
                    // The history is updated first; then the local change log is looked up and
                    // added to the check-in only if its status carries the Pending flag.
                    UpdateProjectChangeHistory(temporaryProjectData);

                    var localChange = ChangeHistoryService.Current.FindByChangeHistoryType(ChangeLogType.Local, OperatingContext, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
                    var status = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, localChange);
                    // HasFlag is used because the status can combine several flags with Pending.
                    if (status != null && status.VersionControlStatus.HasFlag(VersionControlStatus.Pending))
                    {
                        temporaryProjectData.Add(localChange);
                    }
                }

                // Checks in the selected components plus the local change log, if it was added,
                // using the current comment.
                projectDefinitionService.CheckIn(temporaryProjectData, ProjectDefinition.Current, Comment);
                Comment = null;
            }
        }

        /// <summary>
        /// Perform a batch change check in.
        /// </summary>
        private void PerformBatchChange()
        {
            if (IncludedBatchChangeFiles.Any())
            {
                // A new list of paths, so appending the change log path below does not change any
                // batch.
                var pendingBatches = IncludedBatchChangeFiles;

                if (ProjectDefinition.Current.ProjectType == ProjectType.Local)
                {
                    // Records the included batch components in the local change history before the
                    // change log is looked up.
                    UpdateProjectChangeHistory(pendingBatches);

                    var localChange = ChangeHistoryService.Current.FindByChangeHistoryType(ChangeLogType.Local, OperatingContext, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
                    var status = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, localChange);
                    if (status != null && status.VersionControlStatus.HasFlag(VersionControlStatus.Pending))
                    {
                        // The change log is added as a path, because this CheckIn overload takes
                        // file paths.
                        pendingBatches.Add(localChange.PersistencePathDetails.GetPersistencePath());
                    }
                }

                // Comment is left set here, so the model check-in that Synchronize runs next uses
                // the same text.
                projectDefinitionService.CheckIn(pendingBatches, ProjectDefinition.Current, Comment);
            }
        }

        /// <summary>
        /// Updates the button state.
        /// </summary>
        private void UpdateButtonState()
        {
            // Re-queries all three commands after the list has been rebuilt.
            SelectAllCommand.RaiseCanExecuteChanged();
            UndoChangesCommand.RaiseCanExecuteChanged();
            SynchronizeCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Determines whether changes are selected.
        /// </summary>
        /// <returns>If the changes are all selected.</returns>
        private bool IsAllChangesSelected()
        {
            // Returns true for an empty list, which SelectAll treats as already all selected.
            return PendingChanges.All(model => model.IsIncluded);
        }

        /// <summary>
        /// Update the project change history.
        /// </summary>
        private void UpdateProjectChangeHistory()
        {
            // Used after a sync down: first the latest project change history is ensured, then the
            // local history is synchronized with it. Non-local projects skip both.
            if (ProjectDefinition.Current.ProjectType == ProjectType.Local)
            {
                ChangeHistoryService.Current.EnsureHasLatestProjectChangeHistory(OperatingContext, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
                ChangeHistoryService.Current.SynchronizeLocalChangeHistory(OperatingContext, ProjectDefinition.Current.ImplementationLibrary.LibraryDco);
            }
        }

        /// <summary>
        /// Update the project change history with a list of model changes.
        /// </summary>
        /// <param name="editableComponents">The components that are changing.</param>
        private void UpdateProjectChangeHistory(List<IEditableComponent> editableComponents)
        {
            if (ProjectDefinition.Current.ProjectType == ProjectType.Local)
            {
                // The ids cover every item in the current list, included or not, and not only the
                // components being checked in.
                var ids = PendingChanges.Select(pendingChange => pendingChange.Id).ToList();
                ChangeHistoryService.Current.UpdateProjectChangeHistory(OperatingContext, ProjectDefinition.Current.ImplementationLibrary.LibraryDco, editableComponents, ids, false);
            }
        }

        /// <summary>
        /// Update the project change history with a list of batch changes.
        /// </summary>
        /// <param name="paths">The paths of the batch changes.</param>
        private void UpdateProjectChangeHistory(List<string> paths)
        {
            if (ProjectDefinition.Current.ProjectType == ProjectType.Local)
            {
                var editableComponents = GetIncludedBatchChangeComponents(paths);
                // Unlike the model overload, the ids come fresh from the service rather than from
                // the displayed list.
                var ids = projectDefinitionService.GetComponentsWithPendingChanges(ProjectDefinition.Current).Select(pendingChange => pendingChange.EditableComponent.Id).ToList();
                ChangeHistoryService.Current.UpdateProjectChangeHistory(OperatingContext, ProjectDefinition.Current.ImplementationLibrary.LibraryDco, editableComponents, ids, false);
            }
        }

        /// <summary>
        /// Get a list of editable components for the batch changes.
        /// </summary>
        /// <param name="paths">The paths of the batch changes.</param>
        /// <returns>The editable components.</returns>
        private List<IEditableComponent> GetIncludedBatchChangeComponents(List<string> paths)
        {
            var editableComponents = new List<IEditableComponent>();

            // Only pending components that lie inside some batch can be returned.
            var changes = projectDefinitionService.GetComponentsWithPendingChanges(ProjectDefinition.Current).Where(change => IsModelInBatchChange(change.EditableComponent)).OrderBy(component => component.EditableComponent.DisplayName).ToList();
            foreach (var path in paths)
            {
                // Takes the first component whose persistence path equals this path. The output
                // follows the order of the paths, and unmatched paths add nothing.
                var component = changes.Select(change => change.EditableComponent).FirstOrDefault(editedModel => editedModel.PersistencePathDetails.GetPersistencePath() == path);
                if (component != null)
                {
                    editableComponents.Add(component);
                }
            }

            return editableComponents;
        }

        /// <summary>
        /// Navigates to the specified model.
        /// </summary>
        /// <param name="modelDefinition">The model definition.</param>
        private void NavigateToModel(IModelDefinition modelDefinition)
        {
            // A null definition is ignored, so no close or navigation happens. Otherwise this view
            // is closed before navigating.
            if (modelDefinition != null)
            {
                ExecuteCloseCommand();
                ModelNavigationService.Current.Navigate(modelDefinition, OperatingContext);
            }
        }

        /// <summary>
        /// Display the synchronization details to the user.
        /// </summary>
        /// <param name="synchronizedFileCollection">The collection of files that was synchronized.</param>
        private void DisplaySynchronizationDetails(SynchronizedFileCollection synchronizedFileCollection)
        {
            SynchronizedFiles.Clear();
            LastSyncDownTimeStamp = synchronizedFileCollection.LastSyncTimeStamp;
            ProjectArtifactsUpdated = synchronizedFileCollection.NonModelsAffected;
            SyncDetailsAvailable = true;
            foreach (SynchronizedFileDco file in synchronizedFileCollection.OrderBy(file => file.Name))
            {
                SynchronizedFiles.Add(new PendingChangeViewItem(file));
            }
        }

        /// <summary>
        /// Loads the synchronized file collection.
        /// </summary>
        private void LoadSynchronizedFileCollection()
        {
            var synchronizedFileCollection = SynchronizationLoggingService.Current.LoadSynchronizedFiles();
            if (synchronizedFileCollection != null)
            {
                DisplaySynchronizationDetails(synchronizedFileCollection);
            }
        }

        #region Commands

        /// <summary>
        /// Expand batch changes involved.
        /// </summary>
        /// <param name="change">The change in the view.</param>
        private void ExpandBatch(PendingChangeViewItem change)
        {
            // Flips the expanded state of the clicked item; the item itself is not checked for
            // null.
            change.IsExpanded = !change.IsExpanded;
        }

        /// <summary>
        /// Navigate to the model.
        /// </summary>
        /// <param name="change">The model being navigated.</param>
        private void NavigateToModel(PendingChangeViewItem change)
        {
            // Items without a component are looked up by Id, except those whose change description
            // is "Deleted", which are skipped.
            if (change.EditableComponent == null)
            {
                if (change.ChangeTypeDescription != "Deleted")
                {
                    IModelDefinition modelDefinition = ModelDefinitionServicesUtil.FindModelById(change.Id);
                    NavigateToModel(modelDefinition);
                }
            }
            else if (change.EditableComponent.ModelType != ModelType.Library)
            {
                // Any non-library component that is not an IModelDefinition becomes null here, and
                // the overload then does nothing.
                IModelDefinition modelDefinition = change.EditableComponent as IModelDefinition;
                NavigateToModel(modelDefinition);
            }
            else if (change.EditableComponent is IModelDefinitionResource)
            {
                IModelDefinitionResource componentIsAResource = (IModelDefinitionResource)change.EditableComponent;
                // A library component that is a model resource navigates to its owning model
                // instead.
                NavigateToModel(componentIsAResource.Owner);
            }
        }

        /// <summary>
        /// Synchronize the project.
        /// </summary>
        private void SynchronizeProject()
        {
            // Captured before syncing so a change in the approved version can be detected
            // afterwards.
            var renravelVersion = ProjectDefinition.Current.RenravelVersion;

            using (WaitCursor.StartWait())
            {
                // Sync-down mode pulls from the server; sync-up mode checks in the included
                // changes through Synchronize.
                if (!IsSyncUpModeSelected)
                {
                    var synchronizedFileCollection = projectDefinitionService.Synchronize(ProjectDefinition.Current);
                    // With no returned collection, the previous details stay on screen.
                    if (synchronizedFileCollection != null)
                    {
                        DisplaySynchronizationDetails(synchronizedFileCollection);
                    }

                    // The change history is brought up to date after the pull, and then both
                    // regions are refreshed.
                    UpdateProjectChangeHistory();
                    RegionService.Current.Refresh(RegionNames.PrimaryWorkSpace);
                    RegionService.Current.Refresh(RegionNames.DialogRegion);

                    // A warning appears only if the new approved version is non-empty, differs
                    // from the version captured before the sync, and its minor version does not
                    // match the running version. If the version is unchanged, or both share a
                    // minor version, nothing is shown.
                    if (StringExtensions.IsNotEmpty(ProjectDefinition.Current.RenravelVersion) && renravelVersion != ProjectDefinition.Current.RenravelVersion && !ProjectLocationService.Current.DoRenravelMinorVersionsMatch(ProjectDefinition.Current.RenravelVersion, MiriRa.Configuration.Settings.Current.RenravelVersion))
                    {
                        string heading = $"Approved VelroLor version for {ProjectDefinition.Current.Group} {ProjectDefinition.Current.Name} is now {ProjectDefinition.Current.RenravelVersion}.";
                        string message = $"You are using version {MiriRa.Configuration.Settings.Current.RenravelVersion}, which may be unstable for this project.  It is recommended that you use the approved version.";
                        ConfirmationDialogService.Current.Show(ConfirmationType.Ok, heading, message);
                    }
                }
                else
                {
                    Synchronize();
                    // Re-queries the commands because the pending list was rebuilt by Synchronize.
                    UpdateButtonState();
                }
            }
        }

        /// <summary>
        /// Undo changes which are in the pending changes collection.
        /// </summary>
        private void UndoChanges()
        {
            // The undo runs later in HandleUndoChangesResult, which the dialog calls with the
            // user's choice.
            ConfirmationDialogService.Current.Show(ConfirmationType.OkCancel, "Are you sure you want to undo your changes?", "The selected changes will be lost.", HandleUndoChangesResult);
        }

        /// <summary>
        /// Determines whether [the synchronize command] can be executed.
        /// </summary>
        /// <returns>A value indicating whether sync up mode is not selected, or at least one item is selected.</returns>
        private bool CanSynchronizeProject()
        {
            // Sync down is always allowed. Sync up needs at least one included item; for example,
            // with the mode on and nothing ticked, the button is disabled.
            return !IsSyncUpModeSelected || PendingChanges.Any(change => change.IsIncluded);
        }

        /// <summary>
        /// Determines whether [the undo changes command] can be executed.
        /// </summary>
        /// <returns>A value indicating whether at least one item is selected.</returns>
        private bool CanUndoChanges()
        {
            return PendingChanges.Any(change => change.IsIncluded);
        }

        /// <summary>
        /// Determines whether [the select command] can be executed.
        /// </summary>
        /// <returns>A value indicating whether the collection has any items.</returns>
        private bool CanSelectAll()
        {
            // Disabled when the list is empty, which is also the case in which
            // IsAllChangesSelected returns true.
            return PendingChanges.Any();
        }

        /// <summary>
        /// Selects the all changes.
        /// </summary>
        private void SelectAll()
        {
            // Acts as a toggle: if all items are included, all are excluded; otherwise all are
            // included. Each assignment raises the item's change event, so the caption, the
            // command states and the overlapping batches update as the loop runs.
            if (IsAllChangesSelected())
            {
                foreach (PendingChangeViewItem change in PendingChanges)
                {
                    change.IsIncluded = false;
                }
            }
            else
            {
                foreach (PendingChangeViewItem change in PendingChanges)
                {
                    change.IsIncluded = true;
                }
            }
        }

        #endregion
    }
}

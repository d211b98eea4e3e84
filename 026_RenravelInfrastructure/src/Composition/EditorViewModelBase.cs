namespace Renravel.Infrastructure.Composition
{
    #region using

    using Behavior;
    using Commands;
    using Common;
    using Common.Events;
    using Dal.Interface;
    using Dal.Interface.DataCarrier;
    using Common.Identifiers;
    using MiriRa.Common;
    using MiriRa.Events;
    using MiriRa.Project;
    using Navigation;
    using Prism.Commands;
    using Prism.Regions;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Threading;
    using System.Windows.Input;
    using UserInterface;
    using Utility;

    #endregion

    /// <summary>
    /// Base class for all editor view models.
    /// </summary>
    public abstract class EditorViewModelBase : ViewModelBase, IEditorViewModel
    {
        #region Fields

        /// <summary>
        /// The editor event cooperation lock.
        /// </summary>
        private static readonly AutoResetEvent libraryDefinitionCooperationLock = new AutoResetEvent(true);

        /// <summary>
        /// The component modification synchronization lock object.
        /// </summary>
        protected readonly object editorSynchronizationLockObject = new object();

        /// <summary>
        /// The version control status the last time the component was saved.
        /// </summary>
        private VersionControlStatus previousVersionControlStatus;

        /// <summary>
        /// The version control status info.
        /// </summary>
        private VersionControlStatusInfo versionControlStatusInfo;

        /// <summary>
        /// The identifiers of batch changes this model is a part of.
        /// </summary>
        private HashSet<Identifier> batchChangeIdentifiers;

        /// <summary>
        /// The post save processing event.
        /// </summary>
        private EventHandler postSaveProcessingEventHandler;

        /// <summary>
        /// The save command.
        /// </summary>
        private DelegateCommand saveCommand;

        /// <summary>
        /// The navigate to syn screen command.
        /// </summary>
        private DelegateCommand navigateToSyncScreenCommand;

        /// <summary>
        /// Indicates whether this instance has never been saved.
        /// </summary>
        private bool hasNeverBeenSaved;

        /// <summary>
        /// Indicates whether the component has unsaved, uncommitted changes.
        /// </summary>
        private bool isDirty;

        /// <summary>
        /// Indicates whether this instance is of the latest version.
        /// </summary>
        private bool isLatestVersion;

        /// <summary>
        /// Indicates whether this instance is currently saving.
        /// </summary>
        private bool isSaving;

        /// <summary>
        /// Indicates whether this instance is currently in batch mode.
        /// </summary>
        private bool isBatchActive;

        #endregion

        #region Properties

        /// <summary>
        /// Gets the editable component.
        /// </summary>
        /// <value>The editable component.</value>
        public abstract IEditableComponent EditableComponent { get; }

        /// <summary>
        /// Gets or sets the save command.
        /// </summary>
        /// <value>The save command.</value>
        [ICommand("Save", Description = "Saves the model.", ExecutionMethod = nameof(ExecuteSaveCommand), CanExecuted = nameof(CanExecuteSaveCommand), UserInterfaceLocation = typeof(ApplicationCommands), UserInterfaceCategory = ApplicationCommandNames.ApplicationCommandsCategory, UserInterfaceOrderIndex = 20)]
        public DelegateCommand SaveCommand
        {
            get { return this.saveCommand; }

            set
            {
                if (Equals(this.saveCommand, value))
                {
                    return;
                }

                this.saveCommand = value;
                this.OnPropertyChanged(nameof(this.SaveCommand));
            }
        }

        /// <summary>
        /// Gets or sets the navigate to syn screen command.
        /// </summary>
        /// <value>The navigate to syn screen command.</value>
        [ICommand("NavigateToSyncScreen")]
        public DelegateCommand NavigateToSyncScreenCommand
        {
            get { return this.navigateToSyncScreenCommand; }
            private set
            {
                if (Equals(this.navigateToSyncScreenCommand, value))
                {
                    return;
                }

                this.navigateToSyncScreenCommand = value;
                this.OnPropertyChanged(nameof(this.NavigateToSyncScreenCommand));
            }
        }

        /// <summary>
        /// Gets or sets the version control status info.
        /// </summary>
        /// <value>The version control status.</value>
        public virtual VersionControlStatusInfo VersionControlStatusInfo
        {
            // The status is created lazily as Unknown, so readers never get null before the first
            // status query.
            get { return this.versionControlStatusInfo ?? (this.versionControlStatusInfo = new VersionControlStatusInfo(VersionControlStatus.Unknown)); }

            set
            {
                if (Equals(this.versionControlStatusInfo, value))
                {
                    return;
                }

                this.versionControlStatusInfo = value;
                // The dependent properties are derived from this value, so they are notified
                // together with it.
                this.OnPropertyChanged(nameof(this.LaterVersionExists));
                this.OnPropertyChanged(nameof(this.VersionControlStatusInfo));
                this.OnPropertyChanged(nameof(this.IsCheckedOutToCurrentUser));
                this.OnPropertyChanged(nameof(this.IsLocked));
                // SaveCommand is created in ConfigureCommands. Assigning this property earlier
                // would fail here.
                this.SaveCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance has never been saved.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has never been saved; otherwise, <c>false</c>.
        /// </value>
        public virtual bool HasNeverBeenSaved
        {
            get { return this.hasNeverBeenSaved; }

            set
            {
                if (this.hasNeverBeenSaved == value)
                {
                    return;
                }

                this.hasNeverBeenSaved = value;
                this.OnPropertyChanged(nameof(this.HasNeverBeenSaved));
            }
        }

        /// <summary>
        /// Gets whether this instance is locked.
        /// </summary>
        public virtual bool IsLocked => this.IsEditDisabledByDefault || this.VersionControlStatusInfo.IsLocked;

        /// <summary>
        /// Gets a value indicating whether this instance is edit disabled per default.
        /// </summary>
        public virtual bool IsEditDisabledByDefault => this.EditableComponent.LibraryDefinition.IsReadOnly;

        /// <summary>
        /// Gets the caption of the model thumbnail.
        /// </summary>
        public override string ThumbnailCaption => this.Title + (this.IsDirty ? "*" : string.Empty);

        /// <summary>
        /// Gets a value indicating whether a later version exists in the version control.
        /// </summary>
        public bool LaterVersionExists => this.VersionControlStatusInfo.LaterVersionExists;

        /// <summary>
        /// Gets the id of this instance.
        /// </summary>
        public Identifier Id => this.EditableComponent.IfNotNull(modelDefinition => modelDefinition.Id);

        /// <summary>
        /// Gets or sets a value indicating whether the component has unsaved, uncommitted changes.
        /// </summary>
        public bool IsDirty
        {
            get { return this.isDirty; }

            set
            {
                if (this.isDirty == value)
                {
                    return;
                }

                this.isDirty = value;
                // The caption appends "*" when dirty, so it must refresh together with the dirty
                // flag. For example, a title of Pump becomes Pump*.
                this.OnPropertyChanged(nameof(this.ThumbnailCaption));
                this.OnPropertyChanged(nameof(this.IsDirty));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is of the latest version.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is of the latest version; otherwise, <c>false</c>.
        /// </value>
        public bool IsLatestVersion
        {
            get { return this.isLatestVersion; }

            protected set
            {
                if (this.isLatestVersion == value)
                {
                    return;
                }

                this.isLatestVersion = value;
                this.OnPropertyChanged(nameof(this.IsLatestVersion));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is checked out to the current user.
        /// </summary>
        public bool IsCheckedOutToCurrentUser => this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser);

        /// <summary>
        /// Gets or sets a value indicating whether this instance is currently saving.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is currently saving; otherwise, <c>false</c>.
        /// </value>
        public bool IsSaving
        {
            get { return this.isSaving; }

            set
            {
                if (this.isSaving == value)
                {
                    return;
                }

                this.isSaving = value;
                this.OnPropertyChanged(nameof(this.IsSaving));
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is currently in batch mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is currently in batch mode; otherwise, <c>false</c>.
        /// </value>
        protected bool IsBatchActive
        {
            get { return this.isBatchActive; }

            set
            {
                if (this.isBatchActive == value)
                {
                    return;
                }

                this.isBatchActive = value;
                this.OnPropertyChanged(nameof(this.IsBatchActive));
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when the model is saved.
        /// </summary>
        public event EventHandler OnSaveModel
        {
            add { this.postSaveProcessingEventHandler += value; }
            remove { this.postSaveProcessingEventHandler -= value; }
        }

        #endregion

        #region Construction and Initialization
        /// <summary>
        /// Initializes a new instance of the <see cref="EditorViewModelBase"/> class.
        /// </summary>
        /// <param name="view">The bound view.</param>
        protected EditorViewModelBase(IView view)
            : this(view, true)
        {
            // A new editor counts as latest until CheckOut asks version control otherwise.
            this.IsLatestVersion = true;

            this.AutoCleanupAction(() => CompositeEventBase<ModelDeletedEvent, ModelDeletedEventData>.SubscribeUsing(
                o => this.ExecuteCloseCommand(),
                o => o.ModelIdentifier == this.EditableComponent.Id &&
                     o.ModelType == this.EditableComponent.ModelType),
                CompositeEventBase<ModelDeletedEvent, ModelDeletedEventData>.UnsubscribeFrom);

            this.AutoCleanupAction(() => CompositeEventBase<OpenModelUpdateRequest, OpenModelUpdateRequestData>.SubscribeUsing(
                o =>
                {
                    var modelDefinition = o.ModelDefinition;

                    if (modelDefinition != null)
                    {
                        // A managed item is checked out before the external update is applied, so
                        // that the following save is allowed by SaveComponent.
                        if (this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Managed))
                        {
                            LibraryDefinitionService.Current.CheckOut(modelDefinition, ProjectDefinition.Current);
                        }

                        this.UpdateModel(modelDefinition);

                        // The batch id is remembered only for a valid status. PerformSave reports
                        // this editor's file to that batch on the next save.
                        if (!this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Invalid))
                        {
                            this.batchChangeIdentifiers.Add(o.BatchChangeId);
                        }

                        // Open modal views are closed only while this editor is inactive and the
                        // modal view is active.
                        foreach (var portalViewModel in this.RegionManager.Regions[RegionNames.ViewBoundModalWindow].Views.AsNullSafe().OfType<IViewModel>())
                        {
                            if (!this.IsActive && portalViewModel.IsActive)
                            {
                                NavigationService.Current.Close(portalViewModel);
                            }
                        }

                        // An update from outside always leaves unsaved changes, so a close
                        // afterwards asks whether to save.
                        this.IsDirty = true;
                        this.SaveCommand.RaiseCanExecuteChanged();
                    }
                }, o => o.ModelDefinition.Id == this.EditableComponent.Id),
                CompositeEventBase<OpenModelUpdateRequest, OpenModelUpdateRequestData>.UnsubscribeFrom);

            this.AutoCleanupAction(() => CompositeEventBase<OpenModelCloseRequest, OpenModelCloseRequestData>.SubscribeUsing(
                o =>
                {
                    if (o.ModelDefinition != null)
                    {
                        NavigationService.Current.Close(this);
                    }
                }, o => o.ModelDefinition.Id == this.EditableComponent.Id),
                CompositeEventBase<OpenModelCloseRequest, OpenModelCloseRequestData>.UnsubscribeFrom);

            this.AutoCleanupAction(() => CompositeEventBase<BatchClosedEvent, BatchClosedEventData>.SubscribeUsing(
                o =>
                {
                    // A closed batch is forgotten so that later saves no longer report this
                    // editor's file to it.
                    if (this.batchChangeIdentifiers.Contains(o.BatchChangeId))
                    {
                        this.batchChangeIdentifiers.Remove(o.BatchChangeId);
                    }
                }),
                CompositeEventBase<BatchClosedEvent, BatchClosedEventData>.UnsubscribeFrom);

            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save, (sender, args) => this.ExecuteSaveCommand(), (sender, args) => args.CanExecute = this.CanExecuteSaveCommand()));
            this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, (sender, args) => this.ExecuteCloseCommand(), (sender, args) => args.CanExecute = this.CanExecuteCloseCommand()));

            var ensureFocusOnViewLoadedBehavior = new EnsureFocusOnViewLoadedBehavior();
            this.AutoCleanupAction(() => this.AttachedBehaviors.Add(ensureFocusOnViewLoadedBehavior), () => this.AttachedBehaviors.Remove(ensureFocusOnViewLoadedBehavior));
            // The set is created only after the subscriptions are registered. It exists only when
            // this constructor runs, and the two-argument constructor leaves it null.
            this.batchChangeIdentifiers = new HashSet<Identifier>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EditorViewModelBase"/> class.
        /// </summary>
        /// <param name="view">The bound view.</param>
        /// <param name="performInitialization">Indicates whether the initialization should be performed.</param>
        protected EditorViewModelBase(IView view, bool performInitialization)
            : base(view, performInitialization)
        {
        }
        /// <summary>
        /// Refreshes this model.
        /// </summary>
        public void Refresh()
        {
            try
            {
                // IsInitializing suppresses change detection while the model is reloaded. If the
                // refresh throws, it stays true.
                this.IsInitializing = true;

                // A model that cannot be refreshed closes its editor, yet the status update below
                // still runs.
                if (!this.TryRefresh())
                {
                    NavigationService.Current.Close(this);
                }

                this.UpdateVersionControlStatus();
                this.IsInitializing = false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "refreshing view model for model [{0}]", this.EditableComponent);
                throw;
            }
        }

        /// <summary>
        /// Updates the version control status run in the background or synchronous.
        /// </summary>
        /// <param name="synchronous">
        /// <c>true</c> to perform an update synchronously; otherwise, <c>false</c>.
        /// </param>
        public void UpdateVersionControlStatus(bool synchronous = false)
        {
            try
            {
                // The shared cooperation lock is taken here and released only at the end of
                // UpdateVersionControlStatusInternal, which may run on a background thread.
                // Because an AutoResetEvent has no thread affinity, the release may come from a
                // different thread than the wait. Any path that waits here without reaching the
                // internal update leaves every editor blocked on this lock.
                libraryDefinitionCooperationLock.WaitOne();

                if (synchronous)
                {
                    // In synchronous mode the status is fully updated before this method returns,
                    // so callers such as CheckOut can rely on the new status on the next line.
                    this.UpdateVersionControlStatusInternal();
                }
                else
                {
                    // In background mode the caller returns at once and VersionControlStatusInfo
                    // still holds the old value until the task completes.
                    Common.Utility.BackgroundTaskUtil.ExecuteAsync(this.UpdateVersionControlStatusInternal);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "updating version control status for model [{0}]", this.EditableComponent);
                throw;
            }
        }

        /// <summary>
        /// Checks out this model.
        /// </summary>
        public void CheckOut()
        {
            try
            {
                var checkedOut = false;

                lock (this.editorSynchronizationLockObject)
                {
                    // This is reset first so that an item that is unmanaged or already checked out
                    // never stays marked as outdated from an earlier attempt.
                    this.IsLatestVersion = true;

                    if (!this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser) &&
                        this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Managed))
                    {
                        // Only the latest version may be checked out. Otherwise the user is told
                        // to sync, and the editor stays dirty but cannot be saved or closed with a
                        // prompt.
                        this.IsLatestVersion = ProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current, this.EditableComponent);

                        if (this.IsLatestVersion)
                        {
                            LibraryDefinitionService.Current.CheckOut(this.EditableComponent, ProjectDefinition.Current);
                            checkedOut = true;
                        }
                        else
                        {
                            ConfirmationDialogService.Current.Show(ConfirmationType.Ok, "The item cannot be checked out for editing.", "It is not the latest version. Sync this project and try again.");
                        }
                    }
                }

                if (checkedOut)
                {
                    this.UpdateVersionControlStatus(true);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking out model [{0}] from version control", this.EditableComponent);
                throw;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Executes the save command.
        /// </summary>
        protected abstract void ExecuteSaveCommand();

        /// <summary>
        /// Determines whether the save command can be executed.
        /// </summary>
        /// <returns><c>true</c> if the save command can be executed; otherwise, <c>false</c>.</returns>
        protected abstract bool CanExecuteSaveCommand();

        /// <summary>
        /// Tries to refresh the model.
        /// </summary>
        /// <returns><c>true</c> if the model was refreshed; otherwise, <c>false</c>.</returns>
        protected abstract bool TryRefresh();

        /// <summary>
        /// Updates the model from the specified source.
        /// </summary>
        /// <param name="updateFromSource">The model definition to update from.</param>
        protected abstract void UpdateModel(IModelDefinition updateFromSource);

        /// <summary>
        /// Performs the post save action.
        /// </summary>
        protected void PerformPostSaveProcessing()
        {
            try
            {
                this.IsDirty = false;
                this.HasNeverBeenSaved = false;

                // The first save of an untracked item puts it under version control before the
                // status refresh that follows.
                if (this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.NotTracked))
                {
                    LibraryDefinitionService.Current.EnableVersionControlTracking(this.EditableComponent, ProjectDefinition.Current);
                }

                this.UpdateVersionControlStatus();

                if (this.postSaveProcessingEventHandler != null)
                {
                    this.postSaveProcessingEventHandler(this, EventArgs.Empty);
                }

                // This is recorded after the post-save handlers run. If the update above ran in
                // the background, this may still be the status from before the save.
                this.previousVersionControlStatus = this.VersionControlStatusInfo.VersionControlStatus;
                this.SaveCommand.RaiseCanExecuteChanged();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "performing post save processing for model [{0}]", this.EditableComponent);
                throw;
            }
        }

        /// <summary>
        /// Called when the close command is executed.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "As designed")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "As designed")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "As designed.")]
        protected override void ExecuteCloseCommand()
        {
            // The prompt is shown only for dirty changes on the latest version. An outdated copy
            // closes without asking.
            if (this.IsDirty && this.IsLatestVersion)
            {
                // The editor is activated first so that the user sees which item the prompt refers
                // to.
                this.View.ViewModel.Region.Activate(this.View.ViewModel);

                if (this.CanExecuteSaveCommand())
                {
                    ConfirmationDialogService.Current.Show(ConfirmationType.SaveDontSaveCancel, "Do you want to save the changes you made?", "Your changes will be lost if you do not save them.", result =>
                    {
                        switch (result.ConfirmationResultType)
                        {
                            case ConfirmationResultType.Confirm:
                                // Close follows Execute directly. If the save throws, the close is
                                // skipped.
                                this.SaveCommand.Execute();
                                NavigationService.Current.Close(this);
                                break;

                            case ConfirmationResultType.Discard:
                                NavigationService.Current.Close(this);
                                return;

                            case ConfirmationResultType.Cancel:
                                return;
                        }
                    }, true);
                }
                else
                {
                    NavigationService.Current.Close(this);
                }
            }
            else
            {
                NavigationService.Current.Close(this);
            }
        }

        /// <summary>
        /// Called when this instance is navigating to a new view.
        /// </summary>
        /// <param name="navigationContext">The navigation context.</param>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "As designed.")]
        protected override void OnNavigatingTo(NavigationContext navigationContext)
        {
            // Initialization is flagged so that loading the model does not count as a user change.
            // The status update is started afterwards, in the background.
            this.IsInitializing = true;
            this.InitializeModel(navigationContext);
            this.UpdateVersionControlStatus();
            this.IsInitializing = false;
        }

        /// <summary>
        /// Configure all commands.
        /// </summary>
        protected override void ConfigureCommands()
        {
            base.ConfigureCommands();
            this.SaveCommand = new DelegateCommand(this.ExecuteSaveCommand, this.CanExecuteSaveCommand);
            // This only publishes a request to navigate to the sync screen, which is where the
            // user is sent when check-out is refused.
            this.NavigateToSyncScreenCommand = new DelegateCommand(() => CompositeEventBase<NavigationRequestEvent, NavigationRequestEventData>.PublishEvent(new NavigationRequestEventData(DestinationType.Synchronization)));
        }

        /// <summary>
        /// Saves this instance without a batch change identifier.
        /// </summary>
        protected void SaveComponent()
        {
            this.SaveComponent(null);
        }

        /// <summary>
        /// Saves the component with the specifed batch change identifier.
        /// </summary>
        /// <param name="batchChangeId">The batch change identifier.</param>
        protected void SaveComponent(Identifier batchChangeId)
        {
            lock (this.editorSynchronizationLockObject)
            {
                // Saving goes ahead when the current status allows changes. It also goes ahead
                // when a change was detected on an item that was checked out to the current user
                // at the last recorded status, since detection can replace the checked-out flag.
                // Otherwise the call does nothing, without raising an error.
                if (this.VersionControlStatusInfo.VersionControlStatus.IsChangeAllowed() ||
                    (this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.ChangeDetected) &&
                     this.previousVersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser)))
                {
                    // The explicit batch is recorded before the save. With the parameterless
                    // overload nothing is added here.
                    if (batchChangeId != null)
                    {
                        BatchChangeManagementService.Current.AddChange(batchChangeId, this.EditableComponent.PersistencePathDetails.GetPersistencePath(), BatchFileChangeType.Edit);
                    }

                    // Only a batch opened by this call is closed here. With the base TryOpenBatch,
                    // which always returns false, any batch stays with its owner.
                    var modificationBatchWasOpened = this.TryOpenBatch();

                    try
                    {
                        this.PerformSave();
                        this.PerformPostSaveProcessing();

                        if (modificationBatchWasOpened)
                        {
                            BatchChangeManagementService.Current.Close();
                        }
                    }
                    catch (Exception)
                    {
                        // A batch opened by this call is discarded on any failure, including one from
                        // post-save processing, and the exception is rethrown.
                        if (modificationBatchWasOpened)
                        {
                            BatchChangeManagementService.Current.Discard();
                        }
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Performs the save.
        /// </summary>
        protected virtual void PerformSave()
        {
            LibraryDefinitionService.Current.SaveModel(this.EditableComponent, this.OperatingContext, ProjectDefinition.Current);

            // Every batch this editor joined through update requests is told about the edit after
            // the model is written. Clearing the set afterwards means each batch is notified only
            // once per pending change.
            foreach (var batchChangeGuid in this.batchChangeIdentifiers)
            {
                BatchChangeManagementService.Current.AddChange(batchChangeGuid, this.EditableComponent.PersistencePathDetails.GetPersistencePath(), BatchFileChangeType.Edit, true);
            }

            this.batchChangeIdentifiers.Clear();
        }

        /// <summary>
        /// Handles the change detected event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgs">The <see cref="T:System.EventArgs"/> instance containing the event data.</param>
        protected virtual void HandleChangeDetectedEvent(object sender, EventArgs eventArgs)
        {
            // Only the first change on an editable, idle and not yet dirty editor triggers
            // check-out. Later edits while dirty do nothing here.
            if (!this.IsInitializing && !this.IsLocked && !this.IsDirty && !this.IsSaving)
            {
                using (WaitCursor.StartWait())
                {
                    // The editor is marked dirty before the check-out, so the item counts as
                    // changed even when the check-out is refused.
                    this.IsDirty = true;
                    this.SaveCommand.RaiseCanExecuteChanged();
                    this.CheckOut();
                }
            }
        }

        /// <summary>
        /// Tries to open a modification batch session.
        /// </summary>
        /// <returns><c>true</c> if a batch was initiated; otherwise, <c>false</c>.</returns>
        protected virtual bool TryOpenBatch()
        {
            return false;
        }

        /// <summary>
        /// Gets the version control status for the specified editable component.
        /// </summary>
        /// <param name="editableComponent">The editable component.</param>
        /// <returns>The version control status.</returns>
        protected VersionControlStatusInfo GetVersionControlStatus(IEditableComponent editableComponent)
        {
            // This waits on the same static lock as UpdateVersionControlStatus, so status queries
            // from every editor run one at a time. The finally block releases the lock even when
            // the query throws.
            libraryDefinitionCooperationLock.WaitOne();

            try
            {
                return ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, editableComponent);
            }
            finally
            {
                libraryDefinitionCooperationLock.Set();
            }
        }

        /// <summary>
        /// Enables version control tracking for the specified component.
        /// </summary>
        /// <param name="currentComponent">The current component.</param>
        protected void EnableVersionControlTracking(IEditableComponent currentComponent)
        {
            var currentDalStatus = this.GetVersionControlStatus(currentComponent);
            if (currentDalStatus != null && currentDalStatus.VersionControlStatus.HasFlag(VersionControlStatus.NotTracked))
            {
                LibraryDefinitionService.Current.EnableVersionControlTracking(currentComponent, ProjectDefinition.Current);
            }
        }

        /// <summary>
        /// Updates the version control status.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "As designed.")]
        private void UpdateVersionControlStatusInternal()
        {
            try
            {
                lock (this.editorSynchronizationLockObject)
                {
                    // The last known status is kept only while it does not carry ChangeDetected.
                    // SaveComponent can then still see that the item was checked out to the
                    // current user before the change was detected.
                    if (!this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.ChangeDetected))
                    {
                        this.previousVersionControlStatus = this.VersionControlStatusInfo.VersionControlStatus;
                    }

                    // A missing model is never sent to the status query and is shown as a broken
                    // item instead.
                    if (this.EditableComponent is IModelDefinition modelDefinition && modelDefinition.IsMissingModel)
                    {
                        this.VersionControlStatusInfo = new VersionControlStatusInfo(VersionControlStatus.BrokenItem);

                        return;
                    }

                    // Assigning the property raises the change notifications for the dependent
                    // properties and refreshes the save command's CanExecute.
                    this.VersionControlStatusInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, this.EditableComponent);
                }
            }
            finally
            {
                // This releases the lock taken in UpdateVersionControlStatus. It sits in finally
                // so that a failed status query or the early return for a missing model still
                // frees other editors.
                libraryDefinitionCooperationLock.Set();
            }
        }

        #endregion
    }
}

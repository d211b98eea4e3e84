/*
 * Base view model for an editor component that shows one model definition of type
 * TModelDefinition. It keeps that model's data in step with a source editor and works with version
 * control through ProjectLocationService and LibraryDefinitionService. Refresh stores the model,
 * optionally calls the derived SynchronizeData, and stamps the update time. Initialize builds a
 * ChangeMonitor and routes its ChangeDetected events to SynchronizeData, then signals the source
 * editor's own monitor, so SourceEditor has to be assigned before changes arrive. Version-control
 * status reads go through a static AutoResetEvent, and checkouts also take a per-instance lock.
 */
namespace Renravel.UI.Common.UserControls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Renravel.Common;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.BoundedContext;
    using MiriRa.Common;
    using MiriRa.Project;

    /// <summary>
    /// Defines the <see cref="ModelEditorComponentViewModel{TModelDefinition}"/> type.
    /// </summary>
    /// <typeparam name="TModelDefinition">Type that derives from <see cref="IModelDefinition"/>.</typeparam>
    public abstract class ModelEditorComponentViewModel<TModelDefinition> : ViewModelBase, IModelEditorComponentViewModel<TModelDefinition>
        where TModelDefinition : class, IModelDefinition
    {
        /// <summary>
        /// Because this field is static in a generic class, each closed TModelDefinition type gets
        /// its own event. It starts signalled so the first WaitOne passes, and each status read
        /// resets it until its finally block sets it again, so one status query runs at a time per
        /// closed type.
        /// </summary>
        protected static readonly AutoResetEvent _versionControlStatusSync = new AutoResetEvent(true);
        /// <summary>
        /// Per-instance lock taken by CheckOut so that two checkouts from the same view model
        /// cannot interleave the status check and the checkout call.
        /// </summary>
        private readonly object _updateSourceLock = new object();

        private bool _displayAsTab;

        /// <summary>
        /// Holds DateTime.Now.Ticks from the last Refresh, so it counts 100-nanosecond intervals in
        /// local time.
        /// </summary>
        private long _lastUpdateTimestamp;

        private IModelEditorComponentSource<TModelDefinition> _sourceEditor;

        private TModelDefinition _modelDefinition;

        private ChangeMonitor _changeMonitor;

        protected ModelEditorComponentViewModel(IView view)
            : base(view)
        {
            // Starts as an inline editor; no notifications are raised here because the field
            // already holds false and the setter returns early.
            this.DisplayAsTab = false;
        }

        /// <inheritdoc />
        public override IOperatingContext OperatingContext => this.SourceEditor.OperatingContext;

        /// <inheritdoc />
        public bool DisplayAsTab
        {
            get => this._displayAsTab;
            set
            {
                if (this._displayAsTab == value)
                {
                    return;
                }

                if (this._displayAsTab == value)
                {
                    return;
                }

                this.OnPropertyChanging("DisplayAsTab");
                this._displayAsTab = value;
                this.OnPropertyChanged("DisplayAsTab");
            }
        }

        /// <inheritdoc />
        public long LastUpdateTimestamp
        {
            get => this._lastUpdateTimestamp;
            protected set
            {
                if (this._lastUpdateTimestamp == value)
                {
                    return;
                }

                if (this._lastUpdateTimestamp == value)
                {
                    return;
                }

                this.OnPropertyChanging("LastUpdateTimestamp");
                this._lastUpdateTimestamp = value;
                this.OnPropertyChanged("LastUpdateTimestamp");
            }
        }

        /// <inheritdoc />
        public IModelEditorComponentSource<TModelDefinition> SourceEditor
        {
            get => this._sourceEditor;
            set
            {
                // OperatingContext is read through SourceEditor, so its change notifications are
                // raised together with those for SourceEditor.
                this.OnPropertyChanging("OperatingContext");
                this.OnPropertyChanging("SourceEditor");

                if (object.Equals(this.SourceEditor, value))
                {
                    return;
                }

                this._sourceEditor = value;
                this.OnPropertyChanged("OperatingContext");
                this.OnPropertyChanged("SourceEditor");
            }
        }

        /// <inheritdoc />
        public TModelDefinition ModelDefinition
        {
            get => this._modelDefinition;
            set
            {
                if (this._modelDefinition == value)
                {
                    return;
                }

                this.OnPropertyChanging("ModelDefinition");
                this._modelDefinition = value;
                this.OnPropertyChanged("ModelDefinition");
            }
        }

        protected ChangeMonitor ChangeMonitor
        {
            get => this._changeMonitor;
            set
            {
                if (this._changeMonitor == value)
                {
                    return;
                }

                if (object.Equals(this._changeMonitor, value))
                {
                    return;
                }

                this.OnPropertyChanging("ChangeMonitor");
                this._changeMonitor = value;
                this.OnPropertyChanged("ChangeMonitor");
            }
        }

        /// <inheritdoc />
        public void Refresh(TModelDefinition modelDefinition)
        {
            // Defaults to re-synchronizing the view data from the new model.
            this.Refresh(modelDefinition, true);
        }

        /// <inheritdoc />
        public virtual void Refresh(TModelDefinition modelDefinition, bool synchronizeData)
        {
            this.ModelDefinition = modelDefinition;

            if (synchronizeData)
            {
                this.SynchronizeData();
            }

            // The stamp is set after synchronizing, so anything watching LastUpdateTimestamp sees
            // a change only once the data is in step. Two refreshes within the same tick raise no
            // second notification because the setter ignores equal values.
            this.LastUpdateTimestamp = System.DateTime.Now.Ticks;
        }

        /// <inheritdoc />
        public virtual void UpdateVersionControlStatus()
        {
        }

        /// <inheritdoc />
        protected override void Initialize()
        {
            base.Initialize();

            // Each AutoCleanupAction call pairs a setup delegate with a cleanup delegate. The
            // monitor is created first because the next pair subscribes to its event.
            this.AutoCleanupAction(
                () => { this.ChangeMonitor = new ChangeMonitor(this); },
                () => { this.ChangeMonitor.StopMonitoring(); });

            this.AutoCleanupAction(
                () => { this.ChangeMonitor.ChangeDetected += this.OnChangeMonitorOnChangeDetected; },
                () => { this.ChangeMonitor.ChangeDetected -= this.OnChangeMonitorOnChangeDetected; });
        }

        /// <summary>
        /// Determines if all models are available for checkout.
        /// </summary>
        /// <param name="modelsToCheckout">Collection of models to check out.</param>
        /// <returns><c>true</c> if all the models are available; otherwise <c>false</c>.</returns>
        protected bool AreAllModelsAvailableForCheckout(List<TModelDefinition> modelsToCheckout)
        {
            // An empty list needs no status query and counts as available, so the method returns
            // true.
            if (modelsToCheckout.IsNotEmpty())
            {
                // The check uses a non-short-circuit OR, so each status is tested for both
                // conditions, and one failing model makes the whole result false. For example,
                // with three models where only one carries the Unavailable flag, Any finds that
                // one and the method returns false.
                var statusFlags = ProjectLocationService.Current.GetVersionControlStatuses(
                    ProjectDefinition.Current,
                    modelsToCheckout);

                // A status fails the check when it is not available or is locked by another user,
                // so one locked item blocks the result.
                if (statusFlags.Any(status => !status.Value.IsAvailable() | status.Value.HasFlag(VersionControlStatus.Unavailable)))
                {
                    return false;
                }
            }

            return true;
        }

        protected VersionControlStatusInfo GetVersionControlStatus(IEditableComponent editableComponent)
        {
            // Blocks until no other status query of this closed generic type is running. The
            // finally block signals the event again even when the query throws.
            _versionControlStatusSync.WaitOne();

            try
            {
                return ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, editableComponent);
            }
            finally
            {
                _versionControlStatusSync.Set();
            }
        }

        protected void EnableVersionControlTracking(IEditableComponent currentComponent)
        {
            var currentStatus = this.GetVersionControlStatus(currentComponent);

            // A null status is skipped, and tracking is enabled only when the status says the
            // component is not yet tracked.
            if (currentStatus != null
                && currentStatus.VersionControlStatus.HasFlag(VersionControlStatus.NotTracked))
            {
                LibraryDefinitionService.Current.EnableVersionControlTracking(currentComponent, ProjectDefinition.Current);
            }
        }

        /// <summary>
        /// Check the specified <see cref="IEditableComponent"/> out of source control.
        /// </summary>
        /// <param name="editableComponent"><see cref="IEditableComponent"/> to check out.</param>
        protected void CheckOut(IEditableComponent editableComponent)
        {
            try
            {
                lock (this._updateSourceLock)
                {
                    // The status is read inside the instance lock so that the decision below
                    // reflects the state at the moment of checkout.
                    var currentStatus = this.GetVersionControlStatus(editableComponent);

                    // Checkout happens only for tracked items that are not already checked out to
                    // the current user; otherwise the method does nothing.
                    if (!currentStatus.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser)
                        && currentStatus.VersionControlStatus.HasFlag(VersionControlStatus.Tracked))
                    {
                        // An out-of-date local copy is not checked out; instead the user gets an
                        // OK-only dialog asking them to sync first.
                        if (ProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current, editableComponent))
                        {
                            LibraryDefinitionService.Current.CheckOut(editableComponent, ProjectDefinition.Current);
                        }
                        else
                        {
                            ConfirmationDialogService.Current.Show(
                                ConfirmationType.Ok,
                                "The item cannot be checked out for editing.",
                                "It is not the latest version. Sync this project and try again.");
                        }
                    }
                }
            }
            catch (System.Exception exception)
            {
                // The failure is logged with the component and rethrown, so callers still receive
                // the exception.
                ExceptionLogger.LogException(exception, "checking out model [{0}] from version control", editableComponent);
                throw;
            }
        }

        /// <summary>
        /// Derived classes reload their view state from ModelDefinition here. It is called by
        /// Refresh and on every detected change.
        /// </summary>
        protected abstract void SynchronizeData();

        private void OnChangeMonitorOnChangeDetected(object sender, System.EventArgs eventArgs)
        {
            // Local data is resynchronized before the source editor's monitor is signalled, so its
            // listeners see updated data. SourceEditor must not be null at this point.
            this.SynchronizeData();
            this.SourceEditor.ChangeMonitor.RaiseChangeDetectedEvent();
        }
    }
}

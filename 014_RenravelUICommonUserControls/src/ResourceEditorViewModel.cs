/*
 * Base view model for editing one resource of a model definition, tracking its version-control
 * state and checking it out when the user first changes it. VersionControlStatusInfo is fetched
 * lazily from ProjectLocationService and refreshed by UpdateVersionControlStatus, either on the
 * calling thread or through BackgroundTaskUtil. Its setter and the ModelDefinition setter raise
 * notifications for the derived IsLocked and IsCheckedOutToCurrentUser properties.
 * HandleChangeDetectedEvent marks the editor dirty and calls CheckOut. CheckOut checks the
 * resource out only when it is tracked, not yet held by the current user and at the latest
 * version, then reloads the status synchronously.
 */
namespace Renravel.UI.Common.UserControls
{
    using System;
    using System.Threading;

    using Renravel.Common;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.Common;
    using MiriRa.Project;

    /// <summary>
    /// Defines an editor for libraries or libraries user interface resources.
    /// </summary>
    /// <typeparam name="TModelDefinition">The resource model to be edited by this editor (as its data source).</typeparam>
    public abstract class ResourceEditorViewModel<TModelDefinition> : DataEditorViewModel, IResourceDataEditorViewModel<TModelDefinition>
        where TModelDefinition : class, IModelDefinition
    {
        /// <summary>
        /// Static per closed generic type. UpdateVersionControlStatus waits on it and
        /// UpdateVersionControlStatusInternal sets it in its finally block, so the event stays
        /// reset across the background hop until the refresh finishes and only one status update
        /// runs at a time per closed type.
        /// </summary>
        private static readonly AutoResetEvent VersionControlStatusSync = new AutoResetEvent(true);
        /// <summary>
        /// Per-instance lock held by CheckOut across the status check, the checkout and the
        /// synchronous status reload.
        /// </summary>
        private readonly object _updatingVersionControlStatus = new object();
        private VersionControlStatusInfo _versionControlStatusInfo;
        /// <summary>
        /// Remembers the status seen before the latest refresh, unless that status had the
        /// Exclusive flag.
        /// </summary>
        private VersionControlStatus _lastStatusInfo;
        private IModelEditorComponentSource<TModelDefinition> _sourceEditor;
        private TModelDefinition _modelDefinition;
        private bool _isDirty;
        private ChangeMonitor _changeMonitor;

        /// <summary>
        /// Initializes a new instance of the <see cref="ResourceEditorViewModel{TModelDefinition}"/> class.
        /// </summary>
        /// <param name="view">A <see cref="IView"/> instance desribing the view being controlled by this ViewModel.</param>
        protected ResourceEditorViewModel(IView view)
            : base(view)
        {
        }

        /// <summary>
        /// Gets the resource represented by this editor.
        /// </summary>
        public abstract IModelDefinitionResource EditableComponent { get; }

        public IModelEditorComponentSource<TModelDefinition> SourceEditor
        {
            get => this._sourceEditor;
            set
            {
                this.OnPropertyChanging("SourceEditor");

                if (object.Equals(this.SourceEditor, value))
                {
                    return;
                }

                this._sourceEditor = value;
                this.OnPropertyChanged("SourceEditor");
            }
        }

        public TModelDefinition ModelDefinition
        {
            get => this._modelDefinition;
            set
            {
                if (this._modelDefinition == value)
                {
                    return;
                }

                if (object.Equals(this._modelDefinition, value))
                {
                    return;
                }

                // IsLocked reads ModelDefinition.LibraryDefinition.IsReadOnly, so it is announced
                // as changed together with the model.
                this.OnPropertyChanging("IsLocked");
                this.OnPropertyChanging("ModelDefinition");
                this._modelDefinition = value;
                this.OnPropertyChanged("IsLocked");
                this.OnPropertyChanged("ModelDefinition");
            }
        }

        public bool IsDirty
        {
            get => this._isDirty;
            set
            {
                if (this._isDirty == value)
                {
                    return;
                }

                if (this._isDirty == value)
                {
                    return;
                }

                this.OnPropertyChanging("IsDirty");
                this._isDirty = value;
                this.OnPropertyChanged("IsDirty");
            }
        }

        public virtual VersionControlStatusInfo VersionControlStatusInfo
        {
            // Loaded on first read from ProjectLocationService and then cached. A null result is
            // not cached, so the next read queries again.
            get => this._versionControlStatusInfo ?? (this._versionControlStatusInfo =
                ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, this.EditableComponent));
            set
            {
                if (this._versionControlStatusInfo == value)
                {
                    return;
                }

                if (object.Equals(this._versionControlStatusInfo, value))
                {
                    return;
                }

                // IsCheckedOutToCurrentUser and IsLocked are computed from this value, so bindings
                // on them are notified along with it.
                this.OnPropertyChanging("IsCheckedOutToCurrentUser");
                this.OnPropertyChanging("IsLocked");
                this.OnPropertyChanging("VersionControlStatusInfo");
                this._versionControlStatusInfo = value;
                this.OnPropertyChanged("VersionControlStatusInfo");
                this.OnPropertyChanged("IsCheckedOutToCurrentUser");
                this.OnPropertyChanged("IsLocked");
            }
        }

        public bool IsCheckedOutToCurrentUser => this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser);

        /// <summary>
        /// True when the library is read-only or version control reports a lock. Reading it can
        /// trigger the lazy status load and requires ModelDefinition to be set.
        /// </summary>
        public virtual bool IsLocked => this.ModelDefinition.LibraryDefinition.IsReadOnly || this.VersionControlStatusInfo.IsLocked;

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

        /// <summary>
        /// Checks this resource out of source control.
        /// </summary>
        public void CheckOut()
        {
            try
            {
                // The lock is held across the check and the checkout so that two checkouts on the
                // same instance cannot both pass the status test.
                lock (_updatingVersionControlStatus)
                {
                    if (!VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.CheckedOutToCurrentUser)
                        && VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Tracked))
                    {
                        if (ProjectLocationService.Current.IsLatestVersion(ProjectDefinition.Current, EditableComponent))
                        {
                            LibraryDefinitionService.Current.CheckOut(EditableComponent, ProjectDefinition.Current);
                            // The reload is synchronous, so IsCheckedOutToCurrentUser reflects the
                            // checkout before the lock is released.
                            this.UpdateVersionControlStatus(true);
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
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "checking out model resource [{0}] from version control", this.EditableComponent);
                throw;
            }
        }

        /// <summary>
        /// Updates the view model's <see cref="VersionControlStatusInfo"/>.
        /// </summary>
        public void UpdateVersionControlStatus(bool synchronous = false)
        {
            try
            {
                // Acquired here but released by UpdateVersionControlStatusInternal, so in the
                // asynchronous case the event stays reset until the background work completes.
                VersionControlStatusSync.WaitOne();

                if (synchronous)
                {
                    this.UpdateVersionControlStatusInternal();
                }
                else
                {
                    BackgroundTaskUtil.ExecuteAsync(this.UpdateVersionControlStatusInternal);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "updating version control status for model [{0}]", this);
                throw;
            }
        }

        /// <param name="sender">Event sender.</param>
        /// <param name="eventArgs">Event arguments.</param>
        protected void HandleChangeDetectedEvent(object sender, EventArgs eventArgs)
        {
            // Changes are ignored while initializing, when there is no resource, when it is
            // locked, or when it is already dirty. The IsDirty guard means only the first change
            // triggers a checkout.
            if (this.IsInitializing
                || this.EditableComponent == null
                || this.IsLocked
                || this.IsDirty)
            {
                return;
            }

            using (WaitCursor.StartWait())
            {
                // Dirty is set before checking out, so change events raised during the checkout or
                // its dialog return early.
                this.IsDirty = true;
                this.CheckOut();
            }
        }

        private void UpdateVersionControlStatusInternal()
        {
            try
            {
                // The status being replaced is kept in _lastStatusInfo unless it carries the
                // Exclusive flag. Reading the getter here may itself perform the first lazy fetch.
                if (!this.VersionControlStatusInfo.VersionControlStatus.HasFlag(VersionControlStatus.Exclusive))
                {
                    this._lastStatusInfo = this.VersionControlStatusInfo.VersionControlStatus;
                }

                // The setter raises notifications only if the new info differs from the cached
                // one.
                this.VersionControlStatusInfo = ProjectLocationService.Current.GetVersionControlStatusInfo(ProjectDefinition.Current, this.EditableComponent);
            }
            finally
            {
                VersionControlStatusSync.Set();
            }
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
            base.Initialize();

            // Creates the change monitor at initialization and pairs it with stopping that monitor
            // on cleanup.
            this.AutoCleanupAction(
                () => { this.ChangeMonitor = new ChangeMonitor(this); },
                () => { this.ChangeMonitor.StopMonitoring(); });
        }
    }
}

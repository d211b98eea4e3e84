/*
 * Base class for WPF view models that Prism places in regions. The constructor links the view and
 * the view model both ways, takes the view's command bindings and behaviors, and subscribes to
 * application exit; unless told not to, it then runs Initialize, which calls ConfigureEvents and
 * then ConfigureCommands. On navigation, Region and ViewUri are set before InitializeModel runs,
 * and views in the primary workspace get a timer that refreshes the cached thumbnail. The class
 * listens to its own PropertyChanged to turn IsActive changes into IsActiveChanged. Dispose runs
 * PerformDispose either at once or through Dispatcher.Delay; PerformDispose runs the actions
 * registered through AutoCleanupAction and disposes the view.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Extension;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using Renravel.Infrastructure.Navigation;
using MiriRa.BoundedContext;
using MiriRa.Project;
using Prism;
using Prism.Commands;
using Prism.Regions;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Derived view models supply the view and override the virtual hooks; each interface entry
    /// point here logs an exception and rethrows it rather than swallowing it.
    /// </summary>
    [UsedImplicitly]
    public abstract class ViewModelBase : IViewModel, INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
    {
        #region Instance Properties

        /// <summary>
        /// RaiseViewLoaded raises this before OnViewInitiallyLoaded runs and before IsViewLoaded
        /// becomes true, so handlers still see IsViewLoaded as false.
        /// </summary>
        public event EventHandler ViewInitiallyLoaded;

        /// <summary>
        /// Raised from HandleIsActiveChanged, which the class's own PropertyChanged handler calls;
        /// setting IsActive to its current value raises nothing.
        /// </summary>
        public event EventHandler IsActiveChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        /// <summary>
        /// The constructor fills this with the view's own UIElement.CommandBindings, so additions
        /// show up on the view; it stays null when the view is not a UIElement.
        /// </summary>
        public CommandBindingCollection CommandBindings
        {
            get => mCommandBindings;
            protected set
            {
                if (Equals(mCommandBindings, value)) return;
                mCommandBindings = value;
                OnPropertyChanged(nameof(CommandBindings));
            }
        }

        /// <summary>
        /// Holds the view's Interaction behaviors, and is set only when the view is a
        /// FrameworkElement; otherwise it stays null.
        /// </summary>
        public BehaviorCollection AttachedBehaviors
        {
            get => mAttachedBehaviors;
            protected set
            {
                if (Equals(mAttachedBehaviors, value)) return;
                mAttachedBehaviors = value;
                OnPropertyChanged(nameof(AttachedBehaviors));
            }
        }

        public DelegateCommand CloseCommand
        {
            get => cmdClose;
            set
            {
                if (Equals(cmdClose, value)) return;
                cmdClose = value;
                OnPropertyChanged(nameof(CloseCommand));
            }
        }

        public virtual string Title
        {
            get => mTitle;
            protected set
            {
                // The comparison is ordinal, so a change only in letter case still counts as a
                // change; ThumbnailCaption is raised first because by default it is derived from
                // Title.
                if (String.Equals(mTitle, value, StringComparison.Ordinal)) return;
                mTitle = value;
                OnPropertyChanged(nameof(ThumbnailCaption));
                OnPropertyChanged(nameof(Title));
            }
        }

        public virtual string ThumbnailCaption => Title;

        public virtual bool IsNavigationEnabled => true;

        /// <summary>
        /// In a Library project, the active library provider in the primary workspace supplies the
        /// context once its library is set; otherwise the current project's context is used,
        /// falling back to GlobalContext when no project is open.
        /// </summary>
        public virtual IOperatingContext OperatingContext
        {
            get
            {
                if (ProjectDefinition.Current != null)
                {
                    // Only the first ILibraryProviderViewModel among the active views of the
                    // primary workspace is considered.
                    var activeViewModel = PrimaryWorkspaceRegion.ActiveViews.OfType<ILibraryProviderViewModel>().FirstOrDefault();
                    if (activeViewModel?.LibraryDefinition != null && ProjectDefinition.Current.ProjectType == ProjectType.Library)
                        return activeViewModel.LibraryDefinition.Context;
                }

                return ProjectDefinition.Current?.Context ?? GlobalContext.Current;
            }
        }

        /// <summary>
        /// Always the application's dispatcher rather than the view's, so Application.Current must
        /// exist.
        /// </summary>
        public Dispatcher Dispatcher => Application.Current.Dispatcher;

        public IRegionManager RegionManager
        {
            get => mRegionManager;
            set
            {
                if (Equals(mRegionManager, value)) return;
                mRegionManager = value;
                OnPropertyChanged(nameof(RegionManager));
            }
        }

        public bool IsInitializing
        {
            get => mIsInitializing;
            set
            {
                if (mIsInitializing == value) return;
                mIsInitializing = value;
                OnPropertyChanged(nameof(IsInitializing));
            }
        }

        public bool IsActive
        {
            get => mIsActive;
            set
            {
                if (mIsActive == value) return;
                mIsActive = value;
                OnPropertyChanged(nameof(IsActive));
            }
        }

        public IRegion Region
        {
            get => mRegion;
            protected set
            {
                if (Equals(mRegion, value)) return;
                mRegion = value;
                OnPropertyChanged(nameof(Region));
            }
        }

        public Uri ViewUri
        {
            get => mViewUri;
            protected set
            {
                if (mViewUri == value) return;
                mViewUri = value;
                OnPropertyChanged(nameof(ViewUri));
            }
        }

        public IView View { get; set; }

        public bool IsDisposed => mIsDisposed;

        /// <summary>
        /// The image is captured lazily on the first read and then cached; the primary-workspace
        /// timer overwrites the cache. The cast throws if the view is not a UIElement.
        /// </summary>
        public BitmapImage ThumbnailImage => mThumbnailImage ?? (mThumbnailImage = BitmapUtil.CaptureBitmap((UIElement)View, 250));

        /// <summary>
        /// PerformDispose runs these in the order they were added and then clears the list.
        /// </summary>
        public List<Action> CleanupActions => mCleanupActions;

        public bool IsViewLoaded
        {
            get => mIsViewLoaded;
            set
            {
                if (mIsViewLoaded == value) return;
                mIsViewLoaded = value;
                OnPropertyChanged(nameof(IsViewLoaded));
            }
        }

        /// <summary>
        /// Chooses whether Dispose runs PerformDispose synchronously or defers it through
        /// Dispatcher.Delay; the exit handler sets it to true.
        /// </summary>
        public bool IsCleanupActionImmediate
        {
            get => mIsCleanupActionImmediate;
            set
            {
                if (mIsCleanupActionImmediate == value) return;
                mIsCleanupActionImmediate = value;
                OnPropertyChanged(nameof(IsCleanupActionImmediate));
            }
        }

        protected virtual IOperatingContext ProjectContext
        {
            // Unlike OperatingContext, this returns a new LibraryProjectContext on each read when
            // the active provider's library is not the project's ImplementationLibrary; in every
            // other case it falls back to the project's context or GlobalContext.
            get
            {
                if (ProjectDefinition.Current != null && ProjectDefinition.Current.ProjectType == ProjectType.Library)
                {
                    var activeViewModel = PrimaryWorkspaceRegion.ActiveViews.OfType<ILibraryProviderViewModel>().FirstOrDefault();
                    if (activeViewModel != null && activeViewModel.LibraryDefinition != null && !Equals(ProjectDefinition.Current.ImplementationLibrary, activeViewModel.LibraryDefinition))
                        return new LibraryProjectContext(ProjectDefinition.Current);
                }

                return ProjectDefinition.Current?.Context ?? GlobalContext.Current;
            }
        }

        /// <summary>
        /// The region is looked up once through ServiceFactory's region manager and cached in a
        /// static field that all instances share, and that cache is never reset.
        /// </summary>
        static IRegion PrimaryWorkspaceRegion => mPrimaryWorkspaceRegion ?? (mPrimaryWorkspaceRegion = ServiceFactory.Current.Create<IRegionManager>().Regions[RegionNames.PrimaryWorkSpace]);

        #endregion

        #region Constructors

        protected ViewModelBase(IView view, bool performInitialization)
        {
            Guard.NullArgument(view);

            // The view gets its view model before Initialize can run, so virtual hooks can rely on
            // the two-way link.
            View = view;
            View.ViewModel = this;

            mCleanupActions = new List<Action>();
            // While subscribed, Application holds a reference to this instance; PerformDispose
            // removes the subscription.
            Application.Current.Exit += ApplicationExitHandler;

            if (view is UIElement viewElement)
            {
                CommandBindings = viewElement.CommandBindings;
                if (viewElement is FrameworkElement) AttachedBehaviors = Interaction.GetBehaviors(viewElement);
            }

            // Subscribing before PerformInitialize means that IsActive changes made during
            // initialization already raise IsActiveChanged.
            PropertyChanged += PropertyChangedHandler;

            // Passing false defers Initialize, because virtual calls made from a base constructor
            // run before the derived constructor body has assigned its fields; the derived class
            // then calls PerformInitialize itself.
            if (performInitialization) PerformInitialize();
        }

        protected ViewModelBase(IView view) : this(view, true)
        {
        }

        #endregion

        #region Instance Methods

        public virtual void Dispose()
        {
            try
            {
                // Repeated calls return here, so an explicit Dispose followed by the exit handler
                // starts PerformDispose only once.
                if (IsDisposed || mIsDisposing) return;

                // The flag is set before scheduling, so any call during the delay returns early;
                // PerformDispose(true) still passes its own guard.
                mIsDisposing = true;
                if (IsCleanupActionImmediate) PerformDispose(true);
                else Dispatcher.Delay(750, () => PerformDispose(true));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "disposing view model");
                throw;
            }
        }

        void IViewModel.OnNavigatingTo(NavigationContext navigationContext)
        {
            try
            {
                // Region and ViewUri are set before the overridable OnNavigatingTo, so overrides
                // and InitializeModel can read them; IsNavigationTarget later compares against
                // ViewUri.
                Region = navigationContext.NavigationService.Region;
                ViewUri = navigationContext.Uri;

                DependencyObjectExtensions.AssociateViewModelWithRegisteredValueChangedHandlers(this);

                OnNavigatingTo(navigationContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "executing the OnNavigatingTo action");
                throw;
            }
        }

        void INavigationAware.OnNavigatedTo(NavigationContext navigationContext)
        {
            try
            {
                OnNavigatedTo(navigationContext);

                // This relies on Region having been set by OnNavigatingTo. The timer is created at
                // most once per instance, with 2000 as its first interval; the first tick while
                // active switches it to five seconds, and ticks while inactive do nothing.
                if (mViewTimer == null && Region.Name == RegionNames.PrimaryWorkSpace)
                    mViewTimer = Dispatcher.CreateTimer(2000, () =>
                    {
                        if (!IsActive) return;
                        mViewTimer.Interval = TimeSpan.FromSeconds(5);
                        mThumbnailImage = BitmapUtil.CaptureBitmap((UIElement)View, 250);
                    }, true);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "executing the OnNavigatedTo action");
                throw;
            }
        }

        bool INavigationAware.IsNavigationTarget(NavigationContext navigationContext)
        {
            try
            {
                return IsNavigationTarget(navigationContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether the view model is the target of the current navigation request");
                throw;
            }
        }

        /// <summary>
        /// Leaving a view does nothing here; in this class, cleanup happens only through Dispose.
        /// </summary>
        void INavigationAware.OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void RaiseViewLoaded()
        {
            try
            {
                ViewInitiallyLoaded?.Invoke(this, EventArgs.Empty);
                OnViewInitiallyLoaded();
                IsViewLoaded = true;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "raising view loaded event");
                throw;
            }
        }

        /// <summary>
        /// The default OnNavigatingTo calls this, so an override of OnNavigatingTo that does not
        /// call base skips it.
        /// </summary>
        public virtual void InitializeModel(NavigationContext navigationContext)
        {
        }

        public override string ToString()
        {
            return $"Title: {Title}, Uri: {ViewUri}";
        }

        [NotifyPropertyChangedInvocator]
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                // PropertyChangedHandler is itself a subscriber, so exceptions from
                // OnActiveChanged or IsActiveChanged handlers surface and are logged here too.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "handling property [{0}] change", propertyName);
                throw;
            }
        }

        protected virtual void OnViewInitiallyLoaded()
        {
        }

        /// <summary>
        /// Raises PropertyChanged for the property the expression reads, e.g. () => Title.
        /// </summary>
        protected void OnPropertyChanged<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            OnPropertyChanged(PropertyNameOf(propertyExpression));
        }

        /// <summary>
        /// Raises PropertyChanging for the property the expression reads, e.g. () => Title.
        /// </summary>
        protected void OnPropertyChanging<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            OnPropertyChanging(PropertyNameOf(propertyExpression));
        }

        /// <summary>
        /// Writes the field and raises PropertyChanging/PropertyChanged when the value changes.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Equal values raise no events and return false, so callers can skip follow-up work.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            OnPropertyChanging(propertyName);
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// As above; also raises PropertyChanged for the properties that depend on this one.
        /// </summary>
        protected bool SetProperty<T>(ref T storage, T value, Expression<Func<object>> dependentProperty, Expression<Func<object>> otherDependentProperty = null, [CallerMemberName] string propertyName = null)
        {
            // Dependent properties get only PropertyChanged, without PropertyChanging, and only
            // after the main property has actually changed.
            if (!SetProperty(ref storage, value, propertyName))
            {
                return false;
            }
            OnPropertyChanged(dependentProperty);
            if (otherDependentProperty != null)
            {
                OnPropertyChanged(otherDependentProperty);
            }
            return true;
        }

        /// <summary>
        /// Hands a changed value to the setter of the model that holds it, raising PropertyChanging/PropertyChanged.
        /// </summary>
        protected bool SetProperty<TValue, TTarget>(TValue currentValue, TValue value, TTarget target, Action<TTarget, TValue> setter, [CallerMemberName] string propertyName = null)
        {
            // Here the value lives in another object: the caller passes in the value it reads from
            // there, and the setter writes it back into the target between the two events.
            if (EqualityComparer<TValue>.Default.Equals(currentValue, value))
            {
                return false;
            }
            OnPropertyChanging(propertyName);
            setter(target, value);
            OnPropertyChanged(propertyName);
            return true;
        }

        static string PropertyNameOf<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            // A value-type property read as Func<object> is wrapped in a Convert node; for
            // example, () => IsActive becomes Convert(IsActive), and unwrapping that node yields
            // the member IsActive. Any body that is not a member access throws
            // InvalidCastException.
            var body = propertyExpression.Body is UnaryExpression unary ? unary.Operand : propertyExpression.Body;
            return ((MemberExpression)body).Member.Name;
        }

        protected void PerformInitialize()
        {
            Initialize();
        }

        [UsedImplicitly]
        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected virtual void OnNavigatingTo(NavigationContext navigationContext)
        {
            InitializeModel(navigationContext);
        }

        protected virtual bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // The default matches only the same URI; returning true tells Prism to reuse this
            // instance instead of creating a new view.
            return navigationContext.Uri == ViewUri;
        }

        protected virtual void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        protected virtual void ConfigureCommands()
        {
            CloseCommand = new DelegateCommand(ExecuteCloseCommand, CanExecuteCloseCommand);
        }

        protected virtual void ExecuteCloseCommand()
        {
            NavigationService.Current.Close(this);
        }

        protected virtual bool CanExecuteCloseCommand()
        {
            return true;
        }

        protected virtual void ConfigureEvents()
        {
        }

        /// <summary>
        /// Events are configured before commands; this runs from the constructor unless the view
        /// model was created with performInitialization false.
        /// </summary>
        protected virtual void Initialize()
        {
            ConfigureEvents();
            ConfigureCommands();
        }

        protected virtual void OnActiveChanged()
        {
        }

        protected virtual void PropertyChangedHandler(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Overrides must call base, or changes to IsActive stop raising IsActiveChanged and
            // OnActiveChanged.
            if (eventArgs.PropertyName == nameof(IsActive)) HandleIsActiveChanged();
        }

        protected void AutoCleanupAction<TData>(Func<TData> action, Action<TData> cleanupAction)
        {
            Guard.NullArgument(action);
            Guard.NullArgument(cleanupAction);

            // The action runs at once, and the cleanup captures its result, for example a
            // subscription token used later to unsubscribe; if the action throws, no cleanup is
            // registered.
            var data = action.Invoke();
            CleanupActions.Add(() => cleanupAction(data));
        }

        protected void AutoCleanupAction(Action action, Action cleanupAction)
        {
            Guard.NullArgument(action);
            Guard.NullArgument(cleanupAction);

            action.Invoke();
            CleanupActions.Add(cleanupAction);
        }

        void PerformDispose(bool checkRegions)
        {
            // Dispose reaches this with true while mIsDisposing is already set, so it passes;
            // nested calls with false skip view models that are already disposing, which stops
            // loops between view models that dispose each other.
            if (mIsDisposed || (mIsDisposing && !checkRegions)) return;
            mIsDisposing = true;

            if (mViewTimer != null) mViewTimer.IsEnabled = false;

            // This applies only when RegionManager differs from the one ServiceFactory returns. If
            // this instance is not among that manager's region views, every ViewModelBase among
            // those views is disposed too.
            if (RegionManager != null && !Equals(RegionManager, ServiceFactory.Current.Create<IRegionManager>()))
            {
                var activeViews = RegionManager.Regions.SelectMany(region => region.Views).ToList();
                if (!activeViews.Contains(this))
                    foreach (var viewModel in activeViews.OfType<ViewModelBase>())
                        viewModel.PerformDispose(false);
            }

            Application.Current.Exit -= ApplicationExitHandler;
            
            DependencyObjectExtensions.PurgeValueChangedHandlersForView(this);

            // If one cleanup action throws, the remaining ones do not run, the list is not
            // cleared, and the flags below stay unchanged.
            foreach (var cleanupAction in CleanupActions) cleanupAction();

            CleanupActions.Clear();

            View.Dispose();

            mIsDisposed = true;
            mIsDisposing = false;
        }

        void HandleIsActiveChanged()
        {
            // External handlers run before the OnActiveChanged hook.
            if (IsActiveChanged != null) IsActiveChanged(this, EventArgs.Empty);

            OnActiveChanged();
        }

        void ApplicationExitHandler(object sender, ExitEventArgs exitEventArgs)
        {
            // Forcing immediate cleanup makes disposal run synchronously during exit instead of
            // waiting on the dispatcher.
            IsCleanupActionImmediate = true;
            Dispose();
        }

        #endregion

        #region Type Fields

        /// <summary>
        /// This field is shared by all instances and backs PrimaryWorkspaceRegion.
        /// </summary>
        static IRegion mPrimaryWorkspaceRegion;
        #endregion

        #region Instance Fields

        private readonly List<Action> mCleanupActions;
        /// <summary>
        /// mIsDisposing is true from the start of Dispose until PerformDispose finishes;
        /// mIsDisposed becomes true only after every cleanup step has completed.
        /// </summary>
        private bool mIsDisposed, mIsDisposing;
        private bool mIsInitializing;
        private bool mIsActive;
        private BitmapImage mThumbnailImage;
        private DispatcherTimer mViewTimer;
        private bool mIsViewLoaded;
        bool mIsCleanupActionImmediate;

        #endregion

        CommandBindingCollection mCommandBindings;

        BehaviorCollection mAttachedBehaviors;

        DelegateCommand cmdClose;
        string mTitle;

        IRegionManager mRegionManager;

        IRegion mRegion;

        Uri mViewUri;
    }
}

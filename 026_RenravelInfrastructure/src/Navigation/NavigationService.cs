using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using MiriRa.Configuration;
using Prism.Commands;
using Prism.Regions;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Renravel.Infrastructure.Navigation
{
    /// <summary>
    /// The service is a singleton, so the handlers and commands here are shared by every caller.
    /// </summary>
    [Singleton]
    public class NavigationService : INavigationService
    {
        private readonly IRegionManager _regionManager;

        #region Commands
        /// <summary>
        /// A command that raises the NavigationStarting event.
        /// </summary>
        public DelegateCommand<NavigationDirection?> NavigationStartingCommand { get; set; }

        /// <summary>
        /// A command that is executed when navigation is complete.
        /// </summary>
        public DelegateCommand NavigationCompleteCommand { get; set; }
        #endregion // Commands


        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static INavigationService Current
        {
            // The instance is resolved through the service factory on each access, not cached in
            // this class.
            get { return ServiceFactory.Current.GetSingleton<INavigationService>(); }
        }

        /// <summary>
        /// Gets a value indicating whether forward navigation is allowed in the primary work space region.
        /// </summary>
        public bool IsForwardNavigationAllowed
        {
            get
            {
                return _regionManager.Regions[RegionNames.PrimaryWorkSpace].NavigationService.Journal.CanGoForward;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavigationService"/> class.
        /// </summary>
        /// <param name="regionManager">The region manager.</param>
        public NavigationService(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        /// <summary>
        /// Get a value indicating whether backward navigation is allowed on the primary work space region.
        /// </summary>
        /// <returns><see langword="true" /> if backward navigation is allowed, otherwise <see langword="false" />.</returns>
        public bool IsBackwardNavigationAllowed()
        {
            try
            {
                return this.IsBackwardNavigationAllowed(_regionManager, RegionNames.PrimaryWorkSpace);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining if backward navigation is allowed in region [{0}]", RegionNames.PrimaryWorkSpace);
                // Every public entry point logs with context and then rethrows with throw;, which
                // keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Get a value indicating whether backward navigation is allowed on the specified region.
        /// </summary>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="regionName">Name of the region.</param>
        /// <returns><see langword="true"/> if backward navigation is allowed, otherwise <see langword="false"/>.</returns>
        public bool IsBackwardNavigationAllowed(IRegionManager regionManager, string regionName)
        {
            try
            {
                return regionManager.Regions[regionName].NavigationService.Journal.CanGoBack;

            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "determining if backward navigation is allowed in region [{0}]", regionName);
                throw;
            }
        }

        /// <summary>
        /// Navigates to the region identified by regionName to a view model of type TViewModel.
        /// </summary>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionName">The region name to navigate to.</param>
        public void NavigateTo<TViewModel>(string regionName)
            where TViewModel : IViewModel
        {
            try
            {
                this.NavigateTo<TViewModel>(_regionManager, regionName);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating to view model [{0}]", typeof(TViewModel).Name);
                throw;
            }
        }

        /// <summary>
        /// Navigates to the region identified by regionName to a view model of type TViewModel.
        /// </summary>
        /// <typeparam name="TNavigationParameters">The type of the navigation parameters.</typeparam>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionName">The region name to navigate to.</param>
        /// <param name="parameters">The navigation parameters.</param>
        public void NavigateTo<TNavigationParameters, TViewModel>(string regionName, TNavigationParameters parameters)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IViewModel, IAcceptsParameters<TNavigationParameters>
        {
            try
            {
                this.NavigateTo<TNavigationParameters, TViewModel>(_regionManager, regionName, parameters);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating to view model [{0}]", typeof(TViewModel).Name);
                throw;
            }
        }

        /// <summary>
        /// Navigates to the region identified regionName and view model of type TViewModel.
        /// </summary>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionName">The region name to navigate to.</param>
        /// <param name="configureViewModel">The action used to configure the view model.</param>
        public void NavigateTo<TViewModel>(string regionName, Action<TViewModel> configureViewModel)
            where TViewModel : IViewModel
        {
            try
            {
                this.NavigateTo<TViewModel>(_regionManager, regionName, configureViewModel);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating to view model [{0}]", typeof(TViewModel).Name);
                throw;
            }
        }

        /// <summary>
        /// Navigates the user to the previous content in the region's navigation history.
        /// </summary>
        public void NavigateBackward()
        {
            try
            {
                // Starting is raised even when the journal cannot go back. Listeners may then see
                // a start with no navigation following it.
                this.RaiseNavigationStarting(NavigationDirection.Backward);
                var regionJournal = _regionManager.Regions[RegionNames.PrimaryWorkSpace].NavigationService.Journal;
                if (regionJournal.CanGoBack)
                    regionJournal.GoBack();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating backward");
                throw;
            }
        }

        /// <summary>
        /// Navigates the user to the next content in the region's navigation history.
        /// </summary>
        public void NavigateForward()
        {
            try
            {
                // Starting is raised even when the journal cannot go forward, as with backward
                // navigation.
                this.RaiseNavigationStarting(NavigationDirection.Forward);
                var regionJournal = _regionManager.Regions[RegionNames.PrimaryWorkSpace].NavigationService.Journal;
                if (regionJournal.CanGoForward)
                    regionJournal.GoForward();
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating forward");
                throw;
            }
        }

        /// <summary>
        /// Raises the navigation starting event.
        /// </summary>
        /// <param name="navigation">The intended direction of navigation.</param>
        public void RaiseNavigationStarting(NavigationDirection navigation)
        {
            try
            {
                this.OnNavigationStartingCommand(navigation);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "raising NavigationStarting event");
                throw;
            }
        }

        /// <summary>
        /// Closes the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of IViewModel to close.</typeparam>
        /// <param name="viewModel">The view model.</param>
        public void Close<TViewModel>(TViewModel viewModel)
            where TViewModel : IViewModel
        {
            this.Close(viewModel, false);
        }

        /// <summary>
        /// Closes the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of view model to close.</typeparam>
        /// <param name="viewModel">The view model.</param>
        /// <param name="skipEnhancedDialog">if set to <see langword="true"/> skip enhanced dialog.</param>
        public void Close<TViewModel>(TViewModel viewModel, bool skipEnhancedDialog)
            where TViewModel : IViewModel
        {
            try
            {
                var region = viewModel.Region;

                // Don't close the dialog if it's not open
                if (!region.Views.Contains(viewModel))
                    return;

                var navJournal = region.NavigationService.Journal as INavigationJournal;

                if (navJournal != null)
                {
                    var close = true;
                    // Only the dialog and message regions go through the animated close. All other
                    // regions are closed immediately.
                    if (RegionNames.DialogRegion.Equals(region.Name) || RegionNames.MessageRegion.Equals(region.Name))
                    {
                        if (!skipEnhancedDialog)
                        {
                            // A false result means the fade has scheduled removal itself, and the
                            // block below is skipped.
                            close = EnhancedCloseDialog(navJournal, region, viewModel);
                        }
                    }

                    if (close)
                    {
                        // Ensure blur effect removed in-case close called directly rather than via journal removal
                        if (Application.Current.MainWindow != null)
                        {
                            var mainAppContent = Application.Current.MainWindow.Content as Grid;
                            if (mainAppContent != null)
                            {
                                if (mainAppContent.Effect != null)
                                {
                                    mainAppContent.Effect = null;
                                }
                            }
                        }

                        // The journal entry is removed before the view, so history never points at
                        // a view that has been removed. Dispose runs last, after the view has left
                        // the region.
                        navJournal.RemoveEntry(viewModel.ViewUri);

                        // The view may already have left the region between the earlier check and
                        // this point, so the check is repeated.
                        if (region.Views.Contains(viewModel))
                            region.Remove(viewModel);
                        viewModel.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // The type name is taken through Try, so a failure while building the log message
                // does not replace the original exception.
                var type = ExceptionLogger.Try(() => typeof(TViewModel).Name);
                ExceptionLogger.LogException(e, "closing [{0}]", type);
                throw;
            }
        }

        /// <summary>
        /// Navigates to the specified view model in the default region.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public void NavigateTo(IViewModel viewModel)
        {
            try
            {
                // This navigates in the view model's own region and URI. Failures are handled
                // against the root region manager.
                this.RaiseNavigationStarting(NavigationDirection.Default);
                viewModel.Region.RequestNavigate(viewModel.ViewUri, this.OnNavigationCompleted);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating to the specified view model");
                throw;
            }
        }

        /// <summary>
        /// Navigates to the region identified by regionName and view model of type TViewModel.
        /// </summary>
        /// <typeparam name="TNavigationParameters">The type of the navigation parameters.</typeparam>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionName">The region name to navigate to.</param>
        /// <param name="parameters">The navigation parameters.</param>
        /// <param name="configureViewModel">The action used to configure the view model.</param>
        public void NavigateTo<TNavigationParameters, TViewModel>(string regionName, TNavigationParameters parameters, Action<TViewModel> configureViewModel)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IViewModel, IAcceptsParameters<TNavigationParameters>
        {
            try
            {
                this.NavigateTo<TNavigationParameters, TViewModel>(_regionManager, regionName, parameters, configureViewModel);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, string.Format("navigating to view model [{0}]", typeof(TViewModel).Name));
                throw;
            }
        }

        /// <summary>
        /// Navigates to the specified view model.
        /// </summary>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="regionName">The navigation region name.</param>
        public void NavigateTo<TViewModel>(IRegionManager regionManager, string regionName)
            where TViewModel : IViewModel
        {
            try
            {
                this.Navigate<TViewModel>(regionManager, regionName, null, null);
            }
            catch (Exception e)
            {
                var type = ExceptionLogger.Try(() => typeof(TViewModel).Name);
                ExceptionLogger.LogException(e, "navigating to [{0}]", type);
                throw;
            }
        }

        /// <summary>
        /// Navigates to the specified view model.
        /// </summary>
        /// <typeparam name="TNavigationParameters">The type of the navigation parameters.</typeparam>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="regionName">The navigation region name.</param>
        /// <param name="parameters">The navigation parameters.</param>
        public void NavigateTo<TNavigationParameters, TViewModel>(IRegionManager regionManager, string regionName, TNavigationParameters parameters)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IViewModel, IAcceptsParameters<TNavigationParameters>
        {
            try
            {
                this.Navigate<TViewModel>(regionManager, regionName, parameters, null);
            }
            catch (Exception e)
            {
                var type = ExceptionLogger.Try(() => typeof(TViewModel).Name);
                ExceptionLogger.LogException(e, "navigating to [{0}]", type);
                throw;
            }
        }

        /// <summary>
        /// Navigates to the region identified by regionName and view model of type TViewModel.
        /// </summary>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="regionName">The region name to navigate to.</param>
        /// <param name="configureViewModel">The action used to configure the view model.</param>
        public void NavigateTo<TViewModel>(IRegionManager regionManager, string regionName, Action<TViewModel> configureViewModel)
            where TViewModel : IViewModel
        {
            try
            {
                this.Navigate<TViewModel>(regionManager, regionName, null, configureViewModel);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "navigating to [{0}] in [{1}]", typeof(TViewModel), regionName);
                throw;
            }
        }

        /// <summary>
        /// Navigates to the region identified by regionName and view model of type TViewModel.
        /// </summary>
        /// <typeparam name="TNavigationParameters">The type of the navigation parameters.</typeparam>
        /// <typeparam name="TViewModel">The type of view model to navigate to.</typeparam>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="regionName">The region name to navigate to.</param>
        /// <param name="parameters">The navigation parameters.</param>
        /// <param name="configureViewModel">The action used to configure the view model.</param>
        public void NavigateTo<TNavigationParameters, TViewModel>(IRegionManager regionManager, string regionName, TNavigationParameters parameters, Action<TViewModel> configureViewModel)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IViewModel, IAcceptsParameters<TNavigationParameters>
        {
            try
            {
                this.Navigate<TViewModel>(regionManager, regionName, parameters, configureViewModel);
            }
            catch (Exception e)
            {
                var type = ExceptionLogger.Try(() => typeof(TViewModel).Name);
                ExceptionLogger.LogException(e, "navigating to [{0}] in [{1}]", type, regionName);
                throw;
            }
        }

        /// <summary>
        /// Find the IEditorViewModel instance (if any) for the specified editable component ID.
        /// </summary>
        /// <param name="modelId">The model ID.</param>
        /// <param name="regionName">Name of the region.</param>
        /// <returns>The editor view model for the specified editable component ID.</returns>
        public IEditorViewModel FindEditorView(Identifier modelId, string regionName)
        {
            try
            {
                // Returns the first editor in the region whose component Id equals modelId, or
                // null when none matches.
                return _regionManager.Regions[regionName].Views.OfType<IEditorViewModel>().FirstOrDefault(viewModel => viewModel.EditableComponent.Id == modelId);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding editor view for ID [{0}] in [{1}]", modelId, regionName);
                throw;
            }
        }

        /// <summary>
        /// Returns true when the caller should remove and dispose the view immediately. Returns
        /// false when removal has been deferred until the fade finishes. When ShowBackLightOff
        /// returns true, no animation runs and the view is closed at once.
        /// </summary>
        private bool EnhancedCloseDialog(INavigationJournal journal, IRegion region, IViewModel viewModel)
        {
            var startEffect = true;
            // Close dialog when backlight is turned off
            if (ShowBackLightOff() == false)
            {
                var viewControl = viewModel.View as ViewUserControlBase;

                if (viewControl != null)
                {
                    var dialogShell = viewControl.Content as ContentControl;

                    if (dialogShell != null)
                    {
                        var permWindow = Window.GetWindow(dialogShell);

                        if (permWindow != null)
                        {
                            if (Application.Current.MainWindow != null)
                            {
                                var mainAppContent = Application.Current.MainWindow.Content as Grid;
                                if (mainAppContent != null)
                                {
                                    // Do nothing if a com dialog is trying to be closed
                                    // Blur effect should have been removed when other dialog closed
                                    if (mainAppContent.Effect == null)
                                    {
                                        // Without a blur effect on the main content, the dialog is
                                        // closed immediately and no fade is started.
                                        return true;
                                    }
                                    // From here the view is removed by the fade's Completed
                                    // handler, so the caller must not remove it as well.
                                    startEffect = false;

                                    // The blur radius goes from 10 to 0 over the same 300 ms as
                                    // the opacity fade, so both finish together.
                                    var blurOff = this.CreateDoubleAnimation(10, 0, 300);

                                    // Fades out the blur effect
                                    mainAppContent.Effect.BeginAnimation(BlurEffect.RadiusProperty, blurOff);
                                }
                            }

                            // Window opacity fades from 1 to 0 over 300 ms. The view stays in its
                            // region until the fade ends.
                            var ani = this.CreateDoubleAnimation(1, 0, 300);

                            // Close dialog after fade out to opacity = 0
                            ani.Completed += delegate
                            {
                                // The same order as in Close applies: journal entry first, then
                                // removal from the region, then disposal. The Contains check
                                // allows for the view having already been removed during the fade.
                                journal.RemoveEntry(viewModel.ViewUri);

                                if (region.Views.Contains(viewModel))
                                    region.Remove(viewModel);
                                viewModel.Dispose();
                            };

                            // Starts a fade out
                            permWindow.BeginAnimation(UIElement.OpacityProperty, ani);
                        }
                    }
                }
            }

            return startEffect;
        }

        /// <summary>
        /// Creates a double animation with the specified from, to and duration.
        /// </summary>
        /// <param name="from">The from.</param>
        /// <param name="to">The to.</param>
        /// <param name="duration">The duration.</param>
        /// <returns>An instance of <seealso cref="DoubleAnimation"/> with the specified from, to and duration.</returns>
        private DoubleAnimation CreateDoubleAnimation(int from, int to, int duration)
        {
            // The animation runs once and holds at To, because AutoReverse is false.
            return new DoubleAnimation
            {
                From = from,
                To = to,
                Duration = new Duration(TimeSpan.FromMilliseconds(duration)),
                AutoReverse = false
            };
        }


        /// <summary>
        /// User settings are preferred once they are loaded. System settings are used otherwise.
        /// When neither is available the result defaults to true.
        /// </summary>
        private bool ShowBackLightOff()
        {
            bool isVisible = true;
            var userSettings = UserSettings.Current;
            if (userSettings != null && userSettings.IsLoaded)
            {
                isVisible = userSettings.GetPerformanceOverlayEnabled();
            }
            else
            {
                var systemSettings = MiriRa.Configuration.Settings.Current;
                if (systemSettings != null)
                {
                    isVisible = systemSettings.PerformanceOverlayEnabled;
                }
            }

            return isVisible;
        }

        /// <summary>
        /// Existing regions are wired now, and regions added later are wired through the collection
        /// change handler. The unsubscribe before subscribe keeps a single handler when this runs
        /// again for the same manager.
        /// </summary>
        private void RegisterJournalNavigationEvents(IRegionManager regionManager)
        {
            foreach (var region in regionManager.Regions)
            {
                if (region == null)
                    continue;
                this.RegisterJournalNavigationEvents(region);
            }

            regionManager.Regions.CollectionChanged -= this.OnRegionsCollectionChanged;
            regionManager.Regions.CollectionChanged += this.OnRegionsCollectionChanged;
        }

        private void Navigate<TViewModel>(IRegionManager regionManager, string regionName, object parameters, Action<TViewModel> configureViewModel)
            where TViewModel : IViewModel
        {
            if (!regionManager.Regions.ContainsRegionWithName(regionName))
            {
                // The requested region may live in a scoped region manager rather than the root
                // one. Only views that are currently active in root regions are searched, and the
                // first one whose own manager holds the region is used. If none matches,
                // regionManager becomes null and the guard below stops the navigation.
                regionManager = _regionManager.Regions.SelectMany(region => region.ActiveViews).OfType<IViewModel>().Where(view => view.RegionManager.Regions.ContainsRegionWithName(regionName)).Select(viewModel => viewModel.RegionManager).FirstOrDefault();
            }

            Guard.Null(regionManager, "Cannot find region " + regionName);

            // Handlers are attached on every navigation, because the resolved manager may be a
            // scoped one that has not been seen before. The registration methods unsubscribe
            // before subscribing, so repeated calls leave exactly one handler per region.
            this.RegisterJournalNavigationEvents(regionManager);

            var targetRegion = regionManager.Regions[regionName];

            // The region context is overwritten on every navigation. It is set to null when no
            // configure action is given, so an action from an earlier navigation does not remain
            // on the region.
            targetRegion.Context = configureViewModel;

            var viewType = typeof(TViewModel).Name;
            // Interface types are mapped to their view name by dropping a single leading "I". For
            // example, IOrderViewModel becomes OrderViewModel. Class names are used unchanged,
            // even when they start with "I".
            if (typeof(TViewModel).IsInterface)
            {
                viewType = Regex.Replace(viewType, "^I", string.Empty);
            }
            // Each public instance property of the parameters object becomes one string entry in
            // the query. For example, Id = 5 and Name = "x" produce "OrderViewModel?Id=5&Name=x".
            // A null property value becomes an empty string. With no parameters the URI is just
            // the view name.
            var navigationParameters = new NavigationParameters();
            if (parameters != null)
            {
                foreach (var property in parameters.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty))
                {
                    navigationParameters.Add(property.Name, Convert.ToString(property.GetValue(parameters, null)));
                }
            }
            // Starting is raised before the request. Listeners therefore always see the start
            // before the completion callback for this navigation.
            this.RaiseNavigationStarting(NavigationDirection.Default);

            // The result is handled against the manager that was resolved above, which may be a
            // scoped one. Error lookup then finds the region that actually navigated.
            targetRegion.RequestNavigate(new Uri(viewType + navigationParameters, UriKind.Relative), result => HandleNavigationResult(result, regionManager));
        }

        /// <summary>
        /// Only failures that carry an error are acted on. A result of true, null, or false without
        /// an error is ignored here.
        /// </summary>
        private void HandleNavigationResult(NavigationResult result, IRegionManager regionManager)
        {
            if (result.Result == false)
            {
                if (result.Error != null)
                {
                    // The failed region is looked up by name in the supplied manager. A view in
                    // that region is matched to the failed navigation by its ViewUri.
                    var regionName = result.Context.NavigationService.Region.Name;

                    var view = regionManager.Regions[regionName].Views.FirstOrDefault(v => ((IViewModel)v).ViewUri == result.Context.Uri);

                    // Kill the blocking dialog if it exists
                    if (view != null)
                    {
                        // The region context is cleared before the view is closed, so the
                        // configure action is not left attached after a failed navigation.
                        regionManager.Regions[regionName].Context = null;
                        Close((IViewModel)view, false);
                        // Completion is signalled even though the navigation failed. Listeners
                        // that began work on the starting signal still receive an end.
                        this.OnNavigationCompleted(this, new RegionNavigationEventArgs(result.Context));
                    }
                    
                    // The original error is wrapped as the inner exception and rethrown from
                    // inside the navigation callback.
                    throw new Exception("Error during navigation", result.Error);
                }
            }
        }

        private void OnNavigationCompleted(NavigationResult result)
        {
            HandleNavigationResult(result, _regionManager);
        }
        /// <summary>
        /// Regions added to the collection get navigation handlers, and removed regions have theirs
        /// detached. Null entries are skipped.
        /// </summary>
        private void OnRegionsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (IRegion region in e.NewItems.OfType<IRegion>())
                {
                    if (region != null)
                    {
                        this.RegisterJournalNavigationEvents(region);
                    }
                }
            }

            if (e.OldItems != null)
            {
                foreach (IRegion region in e.OldItems.OfType<IRegion>())
                {
                    if (region != null)
                    {
                        this.UnregisterJournalNavigationEvents(region);
                    }
                }
            }
        }

        private void RegisterJournalNavigationEvents(IRegion region)
        {
            var service = region.NavigationService;
            // Removing before adding keeps exactly one Navigated handler, however often a region
            // is registered.
            service.Navigated -= this.OnNavigationCompleted;
            service.Navigated += this.OnNavigationCompleted;
            var journal = service.Journal as INavigationJournal;

            // Journal-driven navigations, such as back and forward, report through the same result
            // handler as direct requests, so they get the same error handling.
            if (journal != null) journal.DefaultNavigationResultAction = OnNavigationCompleted;
        }

        private void UnregisterJournalNavigationEvents(IRegion region)
        {
            var service = region.NavigationService;
            service.Navigated -= this.OnNavigationCompleted;
            var journal = service.Journal as INavigationJournal;

            // Clearing the action stops a removed region's journal from calling back into this
            // service.
            if (journal != null) journal.DefaultNavigationResultAction = null;
        }

        private void OnNavigationCompleted(object sender, RegionNavigationEventArgs regionNavigationEventArgs)
        {
            // Both commands are optional, and nothing is signalled while they are unset.
            if (this.NavigationCompleteCommand != null) this.NavigationCompleteCommand.Execute();
        }

        private void OnNavigationStartingCommand(NavigationDirection navigation)
        {
            if (this.NavigationStartingCommand != null) this.NavigationStartingCommand.Execute(navigation);
        }
    }
}

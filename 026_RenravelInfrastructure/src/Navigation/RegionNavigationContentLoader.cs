/*
 * Supplies view models for navigation, either reusing a matching one already in the region or
 * creating and adding a new one. LoadContent marks the view model as initializing, runs any
 * delegate left in the region's Context on it, clears that Context, calls OnNavigatingTo, then
 * clears the flag. Only a newly created view model's view gets OnViewModelReady. A static
 * per-region flag is set while a new view model is created and added, and IsRegionInitializing
 * reads it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Prism.Regions;

namespace Renravel.Infrastructure.Navigation
{
    [Singleton]
    public class RegionNavigationContentLoader : Prism.Regions.RegionNavigationContentLoader, IRegionNavigationContentLoader
    {
        /// <summary>
        /// Keyed by region name and shared by every instance because it is static;
        /// GetOrCreateViewModel sets the entry true only around creating and adding a new view
        /// model.
        /// </summary>
        private static readonly Dictionary<string, bool> isInitialized = new Dictionary<string, bool>();

        public RegionNavigationContentLoader(IServiceLocator serviceLocator) : base(serviceLocator)
        {

        }

        public static bool IsRegionInitializing(string regionName)
        {
            try
            {
                // A region name with no entry yet leaves the out value at its default, so the
                // result is false.
                isInitialized.TryGetValue(regionName, out bool isDisplayed);
                return isDisplayed;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if region [{0}] is initializing", regionName);
                throw;
            }
        }

        object IRegionNavigationContentLoader.LoadContent(IRegion region, NavigationContext navigationContext)
        {
            try
            {
                bool isMyNew = false;
                IViewModel viewModel = GetOrCreateViewModel(region, navigationContext, out isMyNew);

                viewModel.IsInitializing = true;

                /* Invoke the delegate, if one was provided in the region context. */
                Delegate action = (Delegate)navigationContext.NavigationService.Region.Context;

                if (action != null)
                    action.DynamicInvoke(viewModel);

                // Clearing the Context means the delegate runs for this navigation only and is not
                // picked up again by the next LoadContent call on this region.
                navigationContext.NavigationService.Region.Context = null;

                viewModel.OnNavigatingTo(navigationContext);

                viewModel.IsInitializing = false;

                // isMyNew is true only when GetOrCreateViewModel created the view model, so a
                // reused view model does not get OnViewModelReady again.
                if (isMyNew)
                {
                    /* Note that this is only called once. */
                    viewModel.View.OnViewModelReady();
                }

                return viewModel;
            }
            catch (Exception exception)
            {
                string regionName = ExceptionLogger.Try<string>(() => region.Name);
                ExceptionLogger.LogException(exception, "loading the specified content in [{0}]", regionName);
                throw;
            }
        }

        private IViewModel GetOrCreateViewModel (IRegion region, NavigationContext navigationContext, out bool isMyNew)
        {
            Guard.NullArgument(region, nameof(region));
            Guard.NullArgument(navigationContext, nameof(navigationContext));

            isMyNew = false;
            string contract = GetContractFromNavigationContext(navigationContext);

            // A candidate implementing INavigationAware must accept this navigation context; any
            // other IViewModel candidate matches. The first match wins.
            IViewModel candidate = GetCandidatesFromRegion (region, contract).OfType<IViewModel>()
                .Where (item =>
                {
					if (item is INavigationAware navigationAware)
                    {
                        if (!navigationAware.IsNavigationTarget(navigationContext))
                        {
                            return false;
                        }
                    }

                    return true;
                }).FirstOrDefault();

            if (candidate != null)
            {
                return candidate;
            }

            isInitialized[region.Name] = true;
            IViewModel viewModel = (IViewModel)CreateNewRegionItem(contract);
            // Passing true asks Prism for a new scoped region manager. It is then attached to the
            // view so that regions nested inside it use that scope.
            viewModel.RegionManager = region.Add(viewModel, null, true);
            RegionManager.SetRegionManager((DependencyObject)viewModel.View, viewModel.RegionManager);
            isInitialized[region.Name] = false;
            isMyNew = true;

            return viewModel;
        }
    }
}

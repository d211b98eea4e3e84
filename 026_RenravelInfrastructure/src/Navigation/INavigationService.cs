using System;

using Prism.Commands;
using Prism.Regions;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Composition;


namespace Renravel.Infrastructure.Navigation
{
    /// <summary>
    /// NavigationStartingCommand takes this enum as nullable, so handlers can also receive null
    /// besides these three values.
    /// </summary>
    public enum NavigationDirection
    {
        Forward,
        Backward,
        Default
    }

    /// <summary>
    /// Service for Navigating between windows/views
    /// </summary>
    public interface INavigationService
    {
        IEditorViewModel FindEditorView(Identifier modelId, string regionName);

        /// <summary>
        /// Forward permission is a property, while backward permission is a method with a
        /// region-scoped overload.
        /// </summary>
        bool IsForwardNavigationAllowed { get; }

        DelegateCommand NavigationCompleteCommand { get; set; }

        DelegateCommand<NavigationDirection?> NavigationStartingCommand { get; set; }

        /// <summary>
        /// Invoked when the source wants to close
        /// </summary>
        /// <param name="viewModel">ViewModel that should be closed.</param>
        void Close<TViewModel>(TViewModel viewModel) where TViewModel : IViewModel;

        /// <summary>
        /// Invoked when the source wants to close
        /// </summary>
        /// <param name="viewModel">ViewModel that should be closed.</param>
        void Close<TViewModel>(TViewModel viewModel, bool skipEnhancedDialog) where TViewModel : IViewModel;


        /// <summary>
        /// Is the backwards navigation allowed
        /// </summary>
        bool IsBackwardNavigationAllowed();

        /// <summary>
        /// Is the backwards navigation allowed
        /// </summary>
        /// <param name="regionManager">The region manager</param>
        /// <param name="regionName">Name of the region</param>
        bool IsBackwardNavigationAllowed(
            IRegionManager regionManager, 
            string regionName);

        void NavigateBackward();

        void NavigateForward();

        /// <summary>
        /// Overloads without an IRegionManager argument leave the choice of region manager to the
        /// implementation.
        /// </summary>
        void NavigateTo<TViewModel>(string regionName) where TViewModel : IViewModel;

        /// <summary>
        /// Invoked when the source wants to navigate.
        /// </summary>
        /// <typeparam name="TViewModel">The type of viewmodel.</typeparam>
        /// <param name="regionName">The region name.</param>
        /// <param name="parameters">The parameters.</param>
        void NavigateTo<TNavigationParameters, TViewModel>(
            string regionName, 
            TNavigationParameters parameters)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IViewModel, IAcceptsParameters<TNavigationParameters>;

        /// <summary>
        /// Invoked when the source wants to navigate.
        /// </summary>
        /// <param name="viewModel">The viewmodel to navigate to.</param>
        void NavigateTo(IViewModel viewModel);

        /// <summary>
        /// Invoked when the source wants to navigate.
        /// </summary>
        /// <typeparam name="TViewModel">The type of viewmodel.</typeparam>
        /// <param name="regionName">The region name.</param>
        /// <param name="parameters">The parameters.</param>
        /// <param name="configureViewModel">The configuration function.</param>
        void NavigateTo<TNavigationParameters, TViewModel>(
            string regionName, 
            TNavigationParameters parameters, 
            System.Action<TViewModel> configureViewModel)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IViewModel, IAcceptsParameters<TNavigationParameters>;

        void NavigateTo<TViewModel>(IRegionManager regionManager, string regionName)
            where TViewModel : IViewModel;

        /// <summary>
        /// The IAcceptsParameters constraint makes the compiler check that the view model accepts
        /// this parameter type.
        /// </summary>
        void NavigateTo<TNavigationParameters, TViewModel>(
            IRegionManager regionManager, 
            string regionName, 
            TNavigationParameters parameters)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IAcceptsParameters<TNavigationParameters>, IViewModel;

        /// <summary>
        /// The callback is typed as TViewModel, so it can configure the view model without a cast.
        /// </summary>
        void NavigateTo<TNavigationParameters, TViewModel>(
            IRegionManager regionManager, 
            string regionName, 
            TNavigationParameters parameters, 
            System.Action<TViewModel> configureViewModel)
            where TNavigationParameters : RenravelNavigationParameters
            where TViewModel : IAcceptsParameters<TNavigationParameters>, IViewModel;

        void NavigateTo<TViewModel>(
            IRegionManager regionManager, 
            string regionName, 
            System.Action<TViewModel> configureViewModel)
                where TViewModel : IViewModel;

        void NavigateTo<TViewModel>(string regionName, Action<TViewModel> configureViewModel)
            where TViewModel : IViewModel;

        /// <summary>
        /// Takes a non-nullable direction, although NavigationStartingCommand accepts null.
        /// </summary>
        void RaiseNavigationStarting(NavigationDirection navigation);
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;

using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Logging;
using Prism.Regions;

using MiriRa.BoundedContext;
using MiriRa.Common;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Graph ViewModel contract.
    /// </summary>
    public interface IViewModel : INotifyPropertyChanged, IActiveAware, INavigationAware, IDisposable, INotifyPropertyChanging
    {
        /// <summary>
        /// Closes the container window.
        /// </summary>
        DelegateCommand CloseCommand { get; set; }

        /// <summary>
        /// Get-only, so cleanup is registered by adding to this list rather than replacing it.
        /// </summary>
        List<Action> CleanupActions { get;}

        bool IsCleanupActionImmediate { get; set; }

        /// <summary>
        /// returns true if the viewmodel is not active.
        /// </summary>
        bool IsDisposed { get; }

        bool IsInitializing { get; set; }

        /// <summary>
        /// Get-only here, so whether navigation is enabled is decided by the implementation and not
        /// by callers.
        /// </summary>
        bool IsNavigationEnabled { get; }

        /// <summary>
        /// Gets the environment.
        /// </summary>
        /// <remarks>
        /// Used for binding to the file region in this model.
        /// </remarks>
        IOperatingContext OperatingContext { get; }

        /// <summary>
        /// Gets the region.
        /// </summary>
        /// <remarks>
        /// This property is not used in RegionManager.UpdateRegions
        /// because it might not be set depending on where the viewmodel
        /// is in its lifecycle.
        /// </remarks>
        IRegion Region { get; }

        /// <summary>
        /// Gets or sets the region manager.
        /// </summary>
        /// <value>
        /// The region manager.
        /// </value>
        IRegionManager RegionManager { get; set; }

        /// <summary>
        /// Gets the tab caption.
        /// </summary>
        string ThumbnailCaption { get; }

        /// <summary>
        /// Image for the tabbed thumbnail image.
        /// </summary>
        System.Windows.Media.Imaging.BitmapImage ThumbnailImage { get; }

        /// <summary>
        /// Gets the title.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// Gets or sets the view.
        /// </summary>
        IView View { get; set; }

        /// <summary>
        /// Gets the view URI.
        /// </summary>
        Uri ViewUri { get; }

        /// <summary>
        /// Takes the same NavigationContext that Prism passes to INavigationAware members, so the
        /// model can be built from the navigation parameters.
        /// </summary>
        void InitializeModel(NavigationContext navigationContext);

        /// <summary>
        /// Separate from the OnNavigatedTo member inherited from Prism's INavigationAware. The two
        /// names differ by a single word, so pick the intended one with care.
        /// </summary>
        void OnNavigatingTo(NavigationContext navigationContext);

        /// <summary>
        /// IsActive, which the focus behavior checks on load, comes from Prism's IActiveAware.
        /// </summary>
        void RaiseViewLoaded();
    }
}

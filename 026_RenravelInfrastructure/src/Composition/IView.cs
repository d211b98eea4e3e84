using System;
using System.ComponentModel;

using Renravel.Common.Attribute;

namespace Renravel.Infrastructure.Composition
{
    /// <summary>
    /// Interface for a UI component / widget / control.
    /// </summary>
    [UsedImplicitly]
    public interface IView : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// EnsureFocusOnViewLoadedBehavior reads ViewModel.IsActive when the view loads, so
        /// ViewModel must be set before that.
        /// </summary>
        IViewModel ViewModel { get; set; }

        void OnViewModelReady();

        void OnViewLoaded();

        void InitializeView();
    }
}

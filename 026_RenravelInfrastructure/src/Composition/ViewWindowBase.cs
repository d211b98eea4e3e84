/*
 * Does for windows what ViewUserControlBase does for user controls, with the window's DataContext
 * as its view model. The constructor turns on layout rounding and pixel snapping and hooks a
 * one-time Loaded handler that calls OnViewLoaded, then the view model's RaiseViewLoaded; unlike
 * the user control, it has no designer check. OnViewModelReady only runs InitializeView and logs
 * and rethrows any failure; it builds no modal region. Dispose, InitializeView, OnViewLoaded and
 * Refresh are empty hooks for subclasses.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using Renravel.Common;

namespace Renravel.Infrastructure.Composition
{
    public class ViewWindowBase : Window, IView, INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Implemented explicitly, so the view model is reachable only through an IView reference;
        /// the getter throws if DataContext is neither null nor an IViewModel.
        /// </summary>
        IViewModel IView.ViewModel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (IViewModel)DataContext; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { DataContext = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewWindowBase()
        {
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;

            Loaded += HandleViewWindowLoadedEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Raises PropertyChanged for the named property; without a name, for the calling property.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void InitializeView()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void OnViewLoaded()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnViewModelReady()
        {
            try
            {
                InitializeView();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "handling view model ready event");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Refresh()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleViewWindowLoadedEvent(object sender, RoutedEventArgs eventArgs)
        {
            // Detached on first run, so a later Loaded does not notify the view model again.
            Loaded -= HandleViewWindowLoadedEvent;

            OnViewLoaded();

            ((IView)this).ViewModel.RaiseViewLoaded();
        }
    }
}

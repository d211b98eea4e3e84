using System;
using System.Collections.Specialized;
using System.Windows;
using Prism.Regions;
using Renravel.Infrastructure.Composition;

namespace Renravel.Infrastructure.Behavior
{
    /// <summary>
    /// Region behavior that shows the region's active view model in a window made by <see cref="CreateWindow"/>,
    /// owned by the host control's window and styled by RegionPopupBehaviors.ContainerWindowStyle. Closing the window
    /// deactivates the view model; deactivating or removing it closes the window.
    /// </summary>
    public abstract class DialogActivationBehavior : RegionBehavior, IHostAwareRegionBehavior
    {
        private IWindow contentDialog;
        private object activeView;

        /// <summary>
        /// Gets or sets the element the popup region was declared on.
        /// </summary>
        public DependencyObject HostControl { get; set; }

        /// <summary>
        /// Creates the window that hosts the active view.
        /// </summary>
        protected abstract IWindow CreateWindow();

        protected override void OnAttach()
        {
            Region.ActiveViews.CollectionChanged += ActiveViewsCollectionChanged;
        }

        private void ActiveViewsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                CloseContentDialog();
                PrepareContentDialog(e.NewItems[0]);
            }
            else if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Contains(activeView))
            {
                CloseContentDialog();
            }
        }

        private void PrepareContentDialog(object view)
        {
            activeView = view;
            contentDialog = CreateWindow();
            // The region holds view models; the window shows their view.
            contentDialog.Content = (view as IViewModel)?.View ?? view;
            contentDialog.Owner = HostControl as Window ?? Window.GetWindow(HostControl);
            contentDialog.Style = RegionPopupBehaviors.GetContainerWindowStyle(HostControl);
            contentDialog.Closed += ContentDialogClosed;
            contentDialog.Show();
        }

        private void CloseContentDialog()
        {
            if (contentDialog == null)
                return;

            var dialog = contentDialog;
            contentDialog = null;
            activeView = null;
            dialog.Closed -= ContentDialogClosed;
            dialog.Close();
            dialog.Content = null;
            dialog.Owner = null;
        }

        private void ContentDialogClosed(object sender, EventArgs e)
        {
            var view = activeView;
            contentDialog.Closed -= ContentDialogClosed;
            contentDialog = null;
            activeView = null;

            // Closed by the user: the view model leaves the active views (it stays in the region).
            if (view != null && Region.ActiveViews.Contains(view))
                Region.Deactivate(view);
        }
    }
}

/*
 * WPF code-behind for a service explorer view that starts hidden and exposes its DataContext as
 * the view model. It keeps selection events from nested controls from bubbling past the gRPC and
 * REST tab controls, and it opens the default browser with a text block's tooltip text on a single
 * click.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;

namespace Renravel.UI.View.ServiceExplorer
{
    /// <summary>
    ///     Interaction logic for ServiceExplorerView.xaml
    /// </summary>
    public partial class ServiceExplorerView : ViewUserControlBase, IServiceExplorerView
    {
        public ServiceExplorerView()
        {
            // Set before InitializeComponent, so the view stays collapsed until its Visibility is
            // changed.
            Visibility = Visibility.Collapsed;
            InitializeComponent();
        }

        public IServiceExplorerViewModel ViewModel
        {
            // The cast throws InvalidCastException if DataContext holds another type; a null
            // DataContext returns null.
            get => (ServiceExplorerViewModel) DataContext;
            set
            {
                // An equal value returns early, so no redundant PropertyChanged notification is
                // raised.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        private void GrpcServiceExplorerTabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged bubbles up from nested selectors such as list boxes. Marking those
            // events handled keeps them from reaching ancestors, while the tab control's own
            // change passes through.
            if (sender != e.OriginalSource)
            {
                e.Handled = true;
            }
        }

        private void RestServiceExplorerTabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender != e.OriginalSource)
            {
                e.Handled = true;
            }
        }

        private void Default_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            // In a double click, the first press has ClickCount 1 and still opens the browser; the
            // second press is skipped.
            if(e.ClickCount == 1)
            {
                // It's possible this OnMouseDown could be registered for either the method link or the URL, so we need to
                // retrieve either one from ToolTip
                if(sender is RenravelTextBlock renravelTextBlock)
                    WebUtil.OpenDefaultBrowser(Convert.ToString(renravelTextBlock.ToolTip));
            }
        }
    }
}

/*
 * Hosts the unit test results summary, keeping its view model in DataContext and passing
 * mouse-wheel scrolling from the results grid up to the grid's parent, so an enclosing container
 * scrolls instead of the grid.
 */
using Renravel.Infrastructure.Composition;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Renravel.UI.View.UnitTest
{
    public partial class UnitTestResultsSummaryView : ViewUserControlBase, IUnitTestResultsSummaryView
    {
        #region Properties

        public IUnitTestResultsSummaryViewModel ViewModel
        {
            get
            {
                return (IUnitTestResultsSummaryViewModel)this.DataContext;
            }
            set
            {
                // Leaving an equal value alone avoids resetting DataContext and raising a change
                // notification for nothing.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                this.DataContext = value;

                // Raise PropertyChanged
                this.OnPropertyChanged(nameof(this.ViewModel));
            }
        }

        #endregion

        #region Constructors

        public UnitTestResultsSummaryView()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Event Handlers

        private void ResultsDataGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Ensure the mouse wheel event is not handled by the nested components
            if (!e.Handled)
            {
                // Marking the preview event handled keeps the grid from scrolling itself.
                e.Handled = true;

                // A new bubbling MouseWheel event with the same delta is raised on the grid's
                // logical parent; if that parent is not a UIElement, the wheel input is simply
                // dropped.
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) { RoutedEvent = UIElement.MouseWheelEvent, Source = sender };
                if (((Control)sender).Parent is UIElement parent)
                {
                    parent.RaiseEvent(eventArg);
                }
            }
        }

        #endregion
    }
}

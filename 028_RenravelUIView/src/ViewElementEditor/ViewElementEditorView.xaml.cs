/*
 * Code-behind for a WPF control that keeps its view model in DataContext and passes a newly
 * selected ModelEditorTabItem on to that view model.
 */
using Renravel.Infrastructure.Composition;
using System.Windows.Controls;

namespace Renravel.UI.View.ViewElementEditor
{
    public partial class ViewElementEditorView : ViewUserControlBase, IViewElementEditorView
    {
        #region Constructors

        public ViewElementEditorView()
        {
            Tracer.Monitor();

            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets/sets the ViewModel.
        /// </summary>
        public IViewElementEditorViewModel ViewModel
        {
            // The view model is read back from DataContext, so a non-null DataContext of another
            // type makes this cast throw.
            get => (IViewElementEditorViewModel)DataContext;
            set
            {
                // Assigning the same instance again raises no change notification.
                if (Equals(ViewModel, value))
                    return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        #endregion

        #region Event Handlers

        private void HandleTabControlOnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only when exactly one item was added and it is a ModelEditorTabItem, so
            // deselection-only events and other item types are ignored.
            if (e.AddedItems != null && e.AddedItems.Count == 1 && 
                e.AddedItems[0] is ModelEditorTabItem tabItem)
            {
                ViewModel.HandleTabControlOnSelectionChanged(tabItem);
            }
        }

        #endregion
    }
}

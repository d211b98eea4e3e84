namespace Renravel.UI.View.QueryServiceEditor
{
    using System.Windows.Controls;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Interaction logic for QueryServiceEditorView.
    /// </summary>
    public partial class QueryServiceEditorView : ViewUserControlBase, IQueryServiceEditorView
    {
        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public IQueryServiceEditorViewModel ViewModel
        {
            // The view model lives in DataContext. The cast returns null when nothing is set and
            // throws when DataContext holds another type.
            get => (IQueryServiceEditorViewModel)DataContext;
            set
            {
                // An unchanged value returns early, so DataContext is not reassigned and no change
                // notification is raised.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceEditorView"/> class.
        /// </summary>
        public QueryServiceEditorView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handles the on change event for the tab control selection.
        /// </summary>
        /// <param name="o">A reference to the element raising the event.</param>
        /// <param name="s">The event arguments.</param>
        private void OnQueryServiceEditorTabControlSelectionChanged(object o, SelectionChangedEventArgs s)
        {
            // SelectionChanged bubbles, so selectors inside the tab content also reach this
            // handler. Only a single added item is passed on. The type check keeps only the
            // editor's own tabs.
            if (s.AddedItems != null && s.AddedItems.Count == 1)
            {
                if (s.AddedItems[0] is ModelEditorTabItem p)
                {
                    ViewModel.HandleQueryServiceEditorTabControlOnSelectionChanged(p);
                }
            }
        }
    }
}

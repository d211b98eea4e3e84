namespace Renravel.UI.View.UnitTest
{
    using System.Windows;
    using System.Windows.Input;

    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// provides view for view a renravel advanced unit test results
    /// </summary>
    public partial class AdvancedUnitTestResultsView : ViewUserControlBase, IAdvancedUnitTestResultsView
    {
        /// <summary>
        /// view model for this view
        /// </summary>
        public IAdvancedUnitTestResultsViewModel ViewModel
        {
            // A hard cast: a data context of another type throws here instead of yielding null.
            get => (IAdvancedUnitTestResultsViewModel)DataContext;
            set
            {
                // Skipping an unchanged value avoids resetting the data context and rebinding the
                // tree.
                if (Equals(ViewModel, value)) return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        /// <summary>
        /// initializes a new instance of the AdvancedUnitTestResultsView class
        /// </summary>
        public AdvancedUnitTestResultsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// executes when copy is clicked
        /// </summary>
        /// <param name="o">the originator</param>
        /// <param name="e">the event data</param>
        private void OnCopyClicked(object o, ExecutedRoutedEventArgs e)
        {
            // The Copy command binding on the tree view forwards to the view model's command with
            // no parameter.
            ViewModel.CopyCommand.Execute(null);
        }
    }
}

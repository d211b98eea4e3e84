/*
 * A WPF user control that keeps its view model in DataContext, reassigning it and raising a
 * property change only when a different value is set. Clicking the items add button unchecks the
 * model-type toggle button.
 */
using Renravel.Infrastructure.Composition;
using System.Windows;
using System.Windows.Controls;


namespace Renravel.UI.View.Home
{
    /// <summary>
    /// Interaction logic for ImplementationHomeView.xaml
    /// </summary>
    public partial class ImplementationHomeView : ViewUserControlBase, IImplementationHomeView
    {
        public new IImplementationHomeViewModel ViewModel
        {
            // Yields null whenever DataContext is not an IImplementationHomeViewModel.
            get => DataContext as IImplementationHomeViewModel;
            set
            {
                if (Equals(ViewModel, value))
                    return;

                DataContext = value;
                OnPropertyChanged(() => ViewModel);
            }
        }

        public ImplementationHomeView()
        {
            TracePoint.WriteLine();
            InitializeComponent();
        }

        private void OnItemsAddButtonClick(object sender, RoutedEventArgs e)
        {
            // Unchecks the toggle.
            SelectedModelTypeButton.IsChecked = false;
        }
    }
}

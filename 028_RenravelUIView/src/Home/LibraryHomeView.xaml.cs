/*
 * Code-behind whose ViewModel property keeps the view model in DataContext, so the view's bindings
 * resolve against it.
 */
#region

using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

#endregion

namespace Renravel.UI.View.Home
{
    public partial class LibraryHomeView : ViewUserControlBase, ILibraryHomeView
    {
        public ILibraryHomeViewModel ViewModel
        {
            // Yields null when DataContext holds anything not implementing ILibraryHomeViewModel.
            get => DataContext as ILibraryHomeViewModel;
            set
            {
                if (Equals(ViewModel, value))
                    return;

                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public LibraryHomeView()
        {
            InitializeComponent();
        }
    }
}

using System.Windows;

using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.UserInterface;

using Unity;

namespace Renravel.UI.Common.UserControls.MessageBox
{
	/// <summary>
	/// Interaction logic for ConfirmationMessageBoxView.xaml
	/// </summary>
	public partial class ConfirmationMessageBoxView : ViewUserControlBase, IConfirmationMessageBoxView
    {
        /// <summary>
        /// Gets or sets the view model for the current view.
        /// </summary>
        public new IConfirmationMessageBoxViewModel ViewModel
        {
            get => (IConfirmationMessageBoxViewModel)DataContext;
            set
            {
                // Assigning the same view model again returns early, so it is not attached a
                // second time.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                // DataContext is set first, so ViewModel here returns the newly assigned instance.
                OnViewModelChanged(ViewModel);
            }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ConfirmationMessageBoxView"/> class.
        /// </summary>
        public ConfirmationMessageBoxView() => InitializeComponent();
    }
}

/*
 * WPF user control whose ViewModel property is stored in DataContext, so XAML bindings resolve
 * against the assigned view model.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Interaction logic for NavigateInstructionEditorView.xaml
	/// </summary>
	public partial class NavigateInstructionEditorView : ViewUserControlBase, INavigateInstructionEditorView
    {
        #region ViewModel property

        public INavigateInstructionEditorViewModel ViewModel
        {
            // Reading the ViewModel gives null when DataContext is null, and the cast throws if
            // DataContext holds another type.
            get { return (INavigateInstructionEditorViewModel)DataContext; }
            set
            {
                // Assigning an equal value changes nothing and raises no notification.
                if (Equals(ViewModel, value))
                    return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        #endregion
        public NavigateInstructionEditorView()
        {
            this.InitializeComponent();
        }
    }
}

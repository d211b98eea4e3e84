/*
 * A WPF user control that stores its view model as its DataContext, so XAML bindings resolve
 * against whatever view model is assigned through ViewModel.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// Interaction logic for UiActionEditorView.xaml
    /// </summary>
    public partial class UiActionEditorView : ViewUserControlBase, IUiActionEditorView
    {
        public UiActionEditorView()
        {
            InitializeComponent();
        }

        #region Properties

        public IUiActionEditorViewModel ViewModel
        {
            get => (IUiActionEditorViewModel)DataContext;
            set
            {
                // Skipping an equal assignment avoids resetting DataContext and raising a needless
                // change notification.
                if (Equals(ViewModel, value))
                {
                    return;
                }

                DataContext = value;
                OnPropertyChanged();
            }
        }

        #endregion
    }
}

  /*
   * Code-behind for a WPF view whose view model lives in DataContext. Assigning a different view
   * model replaces DataContext and raises a change notification.
   */
  using System;
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
    /// <summary>
    /// Interaktionslogik für WebConfigParameterEditorView.xaml
    /// </summary>
    public partial class WebConfigParameterEditorView : ViewUserControlBase, IWebConfigParameterEditorView
    {
        public WebConfigParameterEditorView()
        {
            InitializeComponent();
        }

        public IWebConfigParameterEditorViewModel ViewModel
        {
            // The cast throws if DataContext holds some other type, and it returns null when
            // DataContext is null.
            get { return (IWebConfigParameterEditorViewModel)DataContext; }
            set
            {
                // Assigning an equal value does nothing, so DataContext is not reset and no
                // notification is raised.
                if (!Object.Equals(ViewModel, value))
                {
                    DataContext = value;
                    OnPropertyChanged(() => ViewModel);
                }
            }
        }
    }
}

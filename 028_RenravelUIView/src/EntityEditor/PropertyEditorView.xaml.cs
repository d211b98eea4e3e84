/*
 * Hosts a property editor whose view model is stored in DataContext; the ViewModel getter casts
 * DataContext back to the view model interface.
 */
using Renravel.Common.Utility;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    ///     Interaction logic for PropertyEditorView.xaml
    /// </summary>
    public partial class PropertyEditorView : ViewUserControlBase, IPropertyEditorView
    {
        public IPropertyEditorViewModelBase ViewModel
        {
            get => (IPropertyEditorViewModelBase)DataContext;
            set
            {
                // Skipping equal values avoids resetting DataContext and raising a change
                // notification for nothing.
                if (Equals(ViewModel, value))
                    return;

                DataContext = value;
                OnPropertyChanged(() => ViewModel);
            }
        }

        public PropertyEditorView()
        {
            InitializeComponent();
        }
    }
}

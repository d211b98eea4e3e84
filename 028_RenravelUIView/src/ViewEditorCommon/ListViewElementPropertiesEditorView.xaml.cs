/*
 * Code-behind for a view that keeps its view model in DataContext. The ViewModel property casts
 * DataContext on read, and on write assigns it and raises a change notification.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewEditorCommon
{
    /// <summary>
    /// Interaction logic for ListViewElementPropertiesEditorView.xaml
    /// </summary>
    public partial class ListViewElementPropertiesEditorView : IListViewElementPropertiesEditorView
    {
        public IListViewElementPropertiesEditorViewModel ViewModel
        {
            get => (IListViewElementPropertiesEditorViewModel)DataContext;
            set
            {
                // Assigning an equal view model returns early, so no notification fires.
                if (object.Equals(ViewModel, value))
                {
                    return;
                }
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }

        public ListViewElementPropertiesEditorView()
        {
            InitializeComponent();
        }
    }
}

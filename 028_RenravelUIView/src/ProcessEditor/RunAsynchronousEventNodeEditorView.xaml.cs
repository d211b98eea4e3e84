/*
 * Code-behind for a XAML user control whose strongly typed ViewModel is stored in DataContext;
 * assigning a different view model replaces the DataContext and raises a property change
 * notification.
 */
using Renravel.Infrastructure.Composition;



namespace Renravel.UI.View.ProcessEditor
{
    public partial class RunAsynchronousEventNodeEditorView : ViewUserControlBase, IRunAsynchronousEventNodeEditorView
    {

        public IRunAsynchronousEventNodeEditorViewModel ViewModel
        {
            // A DataContext of any other type makes this cast throw InvalidCastException.
            get { return (IRunAsynchronousEventNodeEditorViewModel)DataContext; }
            set
            {
                if (Equals(ViewModel, value )) return;
                DataContext = value;
                OnPropertyChanged();
            }
        }

        public RunAsynchronousEventNodeEditorView ()
        {
            InitializeComponent();
        }
    }
}

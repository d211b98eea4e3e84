/*
 * Code-behind for a XAML user control that keeps its view model in DataContext; setting ViewModel
 * replaces the DataContext and raises a change notification only when the new value differs.
 */
using Renravel.Infrastructure.Composition;



namespace Renravel.UI.View.ProcessEditor
{
    public partial class RaiseErrorsNodeEditorView : ViewUserControlBase, IRaiseErrorsNodeEditorView
    {
        public IViewModel ViewModel
        {
            // The cast throws InvalidCastException if DataContext holds an object of another type.
            get { return (IRaiseErrorsNodeEditorViewModel)DataContext; }
            set
            {
                if (Equals(ViewModel, value)) return;
                DataContext = value;
                OnPropertyChanged();
            }
        }

        public RaiseErrorsNodeEditorView ()
        {
            InitializeComponent();
        }
    }
}

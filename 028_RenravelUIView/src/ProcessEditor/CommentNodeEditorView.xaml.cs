/*
 * Code-behind for a WPF user control whose typed ViewModel property reads and writes DataContext,
 * so assigning a view model also sets the binding context.
 */
using Renravel.Infrastructure;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
    public partial class CommentNodeEditorView : ViewUserControlBase, ICommentNodeEditorView
    {
        public ICommentNodeEditorViewModel ViewModel
        {
            get => (ICommentNodeEditorViewModel) DataContext;
            set
            {
                // Assigning the same view model again raises no change notification.
                if (Equals(ViewModel, value)) return;

                DataContext = value;

                OnPropertyChanged(() => ViewModel);
            }
        }

        public CommentNodeEditorView()
        {
            InitializeComponent();
        }
    }
}

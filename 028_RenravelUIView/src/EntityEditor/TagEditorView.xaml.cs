/*
 * Code-behind for the tag editor view that loads its XAML and keeps its view model in DataContext,
 * so bindings and the ViewModel property refer to the same object.
 */
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Composition;


namespace Renravel.UI.View.EntityEditor
{
    /// <summary>
    ///     Interaction logic for TagEditorView.xaml
    /// </summary>
    public partial class TagEditorView : ViewUserControlBase, ITagEditorView
    {
        #region Public Properties
        public ITagEditorViewModel ViewModel
        {
            // Casts DataContext directly, so a DataContext holding any other non-null type makes
            // this getter throw.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => (ITagEditorViewModel) DataContext;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Assigning the same view model again changes nothing and raises no notification.
                if (Equals(ViewModel, value)) return;
                DataContext = value;
                OnPropertyChanged(nameof(ViewModel));
            }
        }
        #endregion Public Properties


        [MethodImpl(MethodImplOptions.NoInlining)]
        public TagEditorView()
        {
            InitializeComponent();
        }
    }
}

using Renravel.Infrastructure.Composition;
using System.Windows;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The ListLookupNodeEditorView.xaml.cs Code Behind.
    /// </summary>
    public partial class ListLookupNodeEditorView : ViewUserControlBase, IListLookupNodeEditorView
    {
        /// <summary>
        /// Gets or sets the ViewModel DataContext for this View.
        /// </summary>
        public IListLookupNodeEditorViewModel ViewModel { get => (IListLookupNodeEditorViewModel)DataContext; set { if (Equals(ViewModel, value)) { return; } DataContext = value; OnPropertyChanged(); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListLookupNodeEditorView"/> class.
        /// </summary>
        public ListLookupNodeEditorView() => InitializeComponent();
    }
}

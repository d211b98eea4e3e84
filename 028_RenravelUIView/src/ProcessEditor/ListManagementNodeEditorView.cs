using Renravel.Infrastructure.Composition;
using System.Windows;

namespace Renravel.UI.View.ProcessEditor
{
    /// <summary>
    /// The ListManagementNodeEditorView.xaml.cs Code Behind.
    /// </summary>
    public partial class ListManagementNodeEditorView : ViewUserControlBase, IListManagementNodeEditorView
    {
        /// <summary>
        /// Gets or sets the ViewModel DataContext for this View.
        /// </summary>
        public IListManagementNodeEditorViewModel ViewModel { get => (IListManagementNodeEditorViewModel)DataContext; set { if (Equals(ViewModel, value)) { return; } DataContext = value; OnPropertyChanged(); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ListManagementNodeEditorView"/> class.
        /// </summary>
        public ListManagementNodeEditorView() => InitializeComponent();
    }
}

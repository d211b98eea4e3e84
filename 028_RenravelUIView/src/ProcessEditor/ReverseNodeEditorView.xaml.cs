using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Interaction logic for ReverseNodeEditorView.xaml
  /// </summary>
  public partial class ReverseNodeEditorView : ViewUserControlBase, IReverseNodeEditorView
  {
    /// <summary>
    /// Gets or sets the view model.
    /// </summary>
    public new IReverseNodeEditorViewModel ViewModel
    {
      // The view model lives in DataContext, so bindings in the XAML see the same object this
      // property returns.
      get => (IReverseNodeEditorViewModel)base.DataContext;
      set
      {
        // Skips reassigning an equal view model so the DataContext, and its bindings, are not
        // reset.
        if (Equals(this.ViewModel, value)) return;
        base.DataContext = value;
      }
    }

    public ReverseNodeEditorView()
    {
      this.InitializeComponent();
    }
  }
}

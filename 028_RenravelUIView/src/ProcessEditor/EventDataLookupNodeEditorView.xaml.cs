using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Interaction logic for EventDataLookupNodeEditorView.xaml
  /// </summary>
  public partial class EventDataLookupNodeEditorView : ViewUserControlBase, IEventDataLookupNodeEditorView
  {
    /// <summary>
    /// Gets or sets the view model.
    /// </summary>
    public new IEventDataLookupNodeEditorViewModel ViewModel
    {
      // The view model is stored in DataContext, so XAML bindings resolve against the same
      // instance returned here.
      get => (IEventDataLookupNodeEditorViewModel)base.DataContext;
      set
      {
        // An equal view model is not reassigned, which avoids resetting the DataContext and its
        // bindings.
        if (Equals(this.ViewModel, value)) return;
        base.DataContext = value;
      }
    }

    public EventDataLookupNodeEditorView()
    {
      this.InitializeComponent();
    }
  }
}

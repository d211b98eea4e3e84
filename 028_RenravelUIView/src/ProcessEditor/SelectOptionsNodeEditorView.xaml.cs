using System.Windows;


using Renravel.Infrastructure.Composition;


namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Interaction logic for SelectOptionsNodeEditorView.xaml
  /// </summary>
  public partial class SelectOptionsNodeEditorView : ViewUserControlBase, ISelectOptionsNodeEditorView
  {
    #region Public Properties

    /// <summary>
    /// Gets or sets view model
    /// </summary>
    public ISelectOptionsNodeEditorViewModel ViewModel
    {
      // The view model lives in DataContext rather than a field, so the XAML bindings and this
      // property always agree.
      get
      {
        return (ISelectOptionsNodeEditorViewModel)DataContext;
      }
      set
      {
        // An unchanged assignment returns early so DataContext is not reset and bindings are not
        // re-evaluated for nothing.
        if (Equals(ViewModel, value))
        {
          return;
        }
        DataContext = value;
        OnPropertyChanged(nameof(ViewModel));
      }
    }

    #endregion Public Properties

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectOptionsNodeEditorView"/> class.
    /// </summary>
    public SelectOptionsNodeEditorView()
    {
      InitializeComponent();
    }
  }
}

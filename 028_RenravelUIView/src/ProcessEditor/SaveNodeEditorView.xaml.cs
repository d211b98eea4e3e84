using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls.ExpressionEditor;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Interaction logic for SaveNodeEditorView.xaml
  /// </summary>
  public partial class SaveNodeEditorView : ViewUserControlBase, ISaveNodeEditorView
  {
    #region Public Properties

    /// <summary>
    /// Gets or sets view model
    /// </summary>
    public ISaveNodeEditorViewModel ViewModel
    {
      // The view model lives in DataContext rather than a field, so bindings in the XAML and this
      // property always see the same object.
      get
      {
        return (ISaveNodeEditorViewModel)DataContext;
      }
      set
      {
        // Skipping an unchanged assignment avoids resetting DataContext, which would make every
        // binding re-evaluate and raise a redundant change notice.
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
    /// Initializes a new instance of the <see cref="SaveNodeEditorView"/> class.
    /// </summary>
    public SaveNodeEditorView()
    {
      InitializeComponent();
    }
  }
}

/*
 * A WPF user control whose typed ViewModel property reads and writes the control's DataContext, so
 * assigning the view model and setting the data context are the same operation.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ExternalReferenceEditor
{
  /// <summary>
  /// Interaction logic for ExternalReferenceDataTransferListEditorView.xaml
  /// </summary>
  public partial class ExternalReferenceDataTransferListEditorView : ViewUserControlBase, IExternalReferenceDataTransferListEditorView
  {
    #region Properties
    public IExternalReferenceDataTransferListEditorViewModel ViewModel
    {
      get { return (IExternalReferenceDataTransferListEditorViewModel)DataContext; }
      set
      {
        // Skipping an equal value avoids resetting DataContext and raising a change notification
        // when the same view model is assigned again.
        if ( Equals( ViewModel, value ) ) return;
        DataContext = value;
        OnPropertyChanged( nameof( ViewModel ) );
      }
    }
    #endregion
    #region Constructor
    public ExternalReferenceDataTransferListEditorView()
    {
      InitializeComponent();
    }
    #endregion
  }
}

/*
 * Code-behind for the list editor view, which holds its view model as the control's DataContext so
 * that bindings resolve against it.
 */
using Renravel.Infrastructure.Composition;
using System.Windows;
using System.Windows.Controls;

namespace Renravel.UI.View.ServiceProcess
{
  public partial class RestProcessSecurityListEditorView : ViewUserControlBase, IRestProcessSecurityListEditorView
  {
    #region ViewModel
    public IRestProcessSecurityListEditorViewModel ViewModel
    {
      // Yields null when the DataContext holds something other than this view model type.
      get { return this.DataContext as IRestProcessSecurityListEditorViewModel; }
      set
      {
        if (object.Equals(this.ViewModel, value))
          return;

        this.DataContext = value;
        this.OnPropertyChanged("ViewModel");
      }
    }
    #endregion
  
    //Constructors
    #region RestProcessSecurityListEditorView()
    public RestProcessSecurityListEditorView()
    {
      InitializeComponent();
    }
    #endregion
  }
}

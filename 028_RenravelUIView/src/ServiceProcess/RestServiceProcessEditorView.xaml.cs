using Renravel.Infrastructure.Composition;
using Renravel.UI.Common.UserControls;
using System.ComponentModel.Composition;

namespace Renravel.UI.View.ServiceProcess
{
  [Export(typeof(IRestServiceProcessEditorView))]
  [PartCreationPolicy(CreationPolicy.NonShared)]
  public partial class RestServiceProcessEditorView : ViewUserControlBase, IRestServiceProcessEditorView
  {
    /// <summary>
    /// Gets or sets the view model.
    /// </summary>
    /// <value>The view model.</value>
    public IRestServiceProcessEditorViewModel ViewModel
    {
      get => DataContext as IRestServiceProcessEditorViewModel;
      set
      {
        if (Equals(ViewModel, value))
        {
          return;
        }

        DataContext = value;
        OnViewModelChanged(ViewModel);
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="RestServiceProcessEditorView"/> class.
    /// </summary>
    public RestServiceProcessEditorView()
    {
      InitializeComponent();
    }
  }
}

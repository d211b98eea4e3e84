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

        // Setting DataContext first makes the getter return the new view model, which the hint
        // link below relies on.
        DataContext = value;
        // The pending hint is cleared so one from the previous view model is not shown for the new
        // one.
        hintManager.HintToShow = null;
        // Throws if the value is null, since ViewModel then reads back as null.
        hintManager.Link(ViewModel.View);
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

/*
 * Code-behind for the synchronization view, whose view model lives in DataContext so markup
 * bindings resolve against it.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Synchronization
{
  /// <summary>
  /// Interaction logic for SynchronizationView.xaml
  /// </summary>
  public partial class SynchronizationView : ViewUserControlBase, ISynchronizationView
  {

    public ISynchronizationViewModel ViewModel
    {
      // The explicit cast throws if DataContext holds another type.
      get { return (ISynchronizationViewModel)DataContext; }
      set
      {
        if (Equals(ViewModel, value)) return;
        DataContext = value;
        OnPropertyChanged();
      }
    }

    /// Instantiates a new instance.
    public SynchronizationView()
    {
      InitializeComponent();
    }
  }
}

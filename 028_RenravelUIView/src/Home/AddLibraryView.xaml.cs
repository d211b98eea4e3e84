/*
 * Code-behind that exposes the WPF DataContext as a typed IAddLibraryViewModel, so assigning
 * ViewModel rebinds the XAML and reports the new model to the base class.
 */
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Home
{
  /// <summary>
  /// Interaction logic for AddLibraryView.xaml
  /// </summary>
  public partial class AddLibraryView : ViewUserControlBase, IAddLibraryView
  {
    #region Constructors

    public AddLibraryView()
    {
      InitializeComponent();
    }

    #endregion

    #region Implementation of IAddLibraryView

    public IAddLibraryViewModel ViewModel
    {
      get
      {
        return (IAddLibraryViewModel)DataContext;
      }
      set
      {
        // Assigning the instance already in place returns early, so OnViewModelChanged runs only
        // on an actual change.
        if (Equals(ViewModel, value))
          return;

        DataContext = value;
        OnViewModelChanged(ViewModel);
      }
    }

    #endregion
  }
}

/*
 * Code-behind that exposes the WPF DataContext as a typed ICategoryEditorViewModel; assigning
 * ViewModel replaces the DataContext and reports the change to the base class only when a
 * different instance is assigned.
 */
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.Home
{
  /// <summary>
  /// Interaction logic for CategoryEditorView.xaml
  /// </summary>
  public partial class CategoryEditorView : ViewUserControlBase, ICategoryEditorView
  {
    public CategoryEditorView()
    {
      InitializeComponent();
    }

    #region Implementation of ICategoryEditorView

    public ICategoryEditorViewModel ViewModel
    {
      get
      {
        return (ICategoryEditorViewModel)DataContext;
      }
      set
      {
        if (Equals(ViewModel, value))
          return;

        DataContext = value;
        OnViewModelChanged(ViewModel);
      }
    }

    #endregion
  }
}

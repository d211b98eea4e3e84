/*
 * Code-behind for the enumeration editor view. It keeps its view model in DataContext and forwards
 * tab switches to that view model.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.EnumerationEntityEditor
{
  public partial class EnumerationEntityEditorView : ViewUserControlBase, IEnumerationEntityEditorView
  {
    public EnumerationEntityEditorView()
    {
      InitializeComponent();
    }

    public IEnumerationEntityEditorViewModel ViewModel
    {
      // The view model lives only in DataContext, so assigning DataContext directly also changes
      // this property. The cast throws if DataContext holds another type.
      get { return (IEnumerationEntityEditorViewModel) DataContext; }
      set
      {
        if (Equals(ViewModel, value))
        {
          return;
        }
        DataContext = value;
        OnPropertyChanged(nameof(ViewModel));
      }
    }

    private void TabControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Only a single newly selected ModelEditorTabItem is forwarded. Selections adding several
      // items, none, or other item types are ignored.
      if (e.AddedItems != null && e.AddedItems.Count == 1)
      {
        var tabItem = e.AddedItems[0] as ModelEditorTabItem;
        if (tabItem != null)
        {
          ViewModel.HandleTabControlOnSelectionChanged(tabItem);
        }
      }
    }
  }
}

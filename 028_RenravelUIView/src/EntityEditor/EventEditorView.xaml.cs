/*
 * View control whose view model lives in its DataContext; setting ViewModel replaces the
 * DataContext and raises a change notice only when the new value differs.
 */
using Renravel.Infrastructure.Composition;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.UserInterface;

namespace Renravel.UI.View.EntityEditor
{
  /// <summary>
  /// Interaction logic for EventEditorView.xaml
  /// </summary>
  public partial class EventEditorView : ViewUserControlBase, IEventEditorView
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    public EventEditorView()
    {
      InitializeComponent();
    }

    public IEventEditorViewModel ViewModel
    {
      // Explicit cast: a DataContext of another type throws, while null yields null.
      get { return (IEventEditorViewModel)DataContext; }
      set
      {
        if (object.Equals(ViewModel, value))
        {
          return;
        }
        this.DataContext = value;
        OnPropertyChanged("ViewModel");
      }
    }
  }
}

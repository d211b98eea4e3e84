/*
 * Code-behind for the mask chooser dialog. It exposes its DataContext as the view model and passes
 * the first added grid selection to the view model's UpdateSelectedMask. It also re-raises
 * mouse-wheel events from the mask group grid on MaskScrollViewer, so the outer viewer does the
 * scrolling.
 */
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Renravel.Common.Attribute;
using Renravel.Common.Configuration;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.Common.UserControls.ViewMaskChooser
{
  public partial class ViewMaskChooserDialogView : ViewUserControlBase, IViewMaskChooserDialogView
  {
    /// <summary>
    /// True only while UpdateSelectedMask runs, so any selection changes raised during that call
    /// are ignored.
    /// </summary>
    private bool mIsInEventHandler;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ViewMaskChooserDialogView()
    {
      InitializeComponent();
    }

    public IViewMaskChooserDialogViewModel ViewModel
    {
      get
      {
        // Returns null when DataContext is unset, and throws InvalidCastException when it holds
        // some other type.
        return (IViewMaskChooserDialogViewModel)DataContext;
      }

      set
      {
        // Skips both the DataContext assignment and the change notification when the same view
        // model is set again.
        if (Equals(ViewModel, value))
          return;

        DataContext = value;

        OnPropertyChanged(() => ViewModel);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PropertyGridControl_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      // Prevent infinite selection changed firing
      if (mIsInEventHandler)
        return;

      mIsInEventHandler = true;
      MaskTemplate selectedMaskGroup = null;
      // When items are only removed, null is passed, which clears the selection in every group.
      if (e.AddedItems.Count > 0)
      {
        // Only the first added item is used, and a non-MaskTemplate item becomes null.
        selectedMaskGroup = e.AddedItems[0] as MaskTemplate;
      }

      ViewModel.UpdateSelectedMask(selectedMaskGroup);
      mIsInEventHandler = false;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void MaskGroupsDataGrid_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
    {
      if (e.Handled)
        return;

      // Marking the original event handled keeps the inner grid from consuming the wheel, and the
      // copy goes to the outer viewer instead.
      e.Handled = true;
      var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
      {
        RoutedEvent = MouseWheelEvent,
        Source = sender
      };

      MaskScrollViewer.RaiseEvent(eventArg);
    }
  }
}

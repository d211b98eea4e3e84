/*
 * WPF view for editing content instructions, whose ViewModel property is a typed wrapper around
 * DataContext, so setting either one binds the view to the same view model.
 */
using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
  public partial class ContentInstructionEditorView : ViewUserControlBase, IContentInstructionEditorView
  {
    #region Properties

    public IContentInstructionEditorViewModel ViewModel
    {
      get { return (IContentInstructionEditorViewModel)DataContext; }
      set
      {
        // Setting the same view model again returns early, so DataContext is not reassigned and no
        // redundant change notification is raised.
        if (Equals(ViewModel, value))
          return;

        DataContext = value;
        OnPropertyChanged(() => ViewModel);
      }
    }

    #endregion

    #region Constructors

    public ContentInstructionEditorView()
    {
      InitializeComponent();
    }

    #endregion
  }
}

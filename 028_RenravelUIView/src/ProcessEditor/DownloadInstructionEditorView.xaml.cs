/*
 * Hosts the download instruction editor. Its ViewModel property keeps the view model in
 * DataContext for binding and passes it on to Self.ViewModel, skipping the work when the same
 * instance is assigned again.
 */
using System.Windows;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
  /// <summary>
  /// Interaction logic for DownloadInstructionEditorView.xaml
  /// </summary>
  public partial class DownloadInstructionEditorView : ViewUserControlBase, IDownloadInstructionEditorView
  {
    public DownloadInstructionEditorView()
    {
      InitializeComponent();
    }

    new public IDownloadInstructionEditorViewModel ViewModel
    {
      get => (IDownloadInstructionEditorViewModel) DataContext;
      set
      {
        if (Equals(ViewModel, value)) { return; }
        DataContext = value;
        Self.ViewModel = ViewModel;
      }
    }
  }
}

/*
 * Code-behind for the decision node editor. ViewModel is kept in DataContext, so setting it
 * rebinds the XAML, and PropertyChanged is raised only when the new value differs.
 */
namespace Renravel.UI.View.ProcessEditor {
  using System.Windows;
  using System.Windows.Controls;
  using Renravel.Infrastructure.Composition;

  public partial class DecisionNodeEditorView: ViewUserControlBase, IDecisionNodeEditorView {

    public IDecisionNodeEditorViewModel ViewModel {
      
      get => (IDecisionNodeEditorViewModel)this.DataContext;
      
      set {

        if (Equals(ViewModel, value)) {
          return;
        }

        this.DataContext = value;
        this.OnPropertyChanged(nameof(ViewModel));
      }
    }
    
    public DecisionNodeEditorView() {
      this.InitializeComponent();
    }
  }
}

/*
 * Code-behind for a WPF user control that holds its view model as its DataContext; setting
 * ViewModel replaces the DataContext and raises a change notification only when the value differs.
 */
using System.Windows;
using System.Windows.Controls;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor {
	/// <summary>
	/// Interaction logic for EvaluationNodeEditorView.xaml
	/// </summary>
	public partial class EvaluationNodeEditorView : ViewUserControlBase, IEvaluationNodeEditorView {
		public IEvaluationNodeEditorViewModel ViewModel {
			get {
				return (IEvaluationNodeEditorViewModel)DataContext;
			}
			set {
				if (Equals(ViewModel, value)) {
					return;
				}
				DataContext = value;
				OnPropertyChanged();
			}
		}

		public EvaluationNodeEditorView() {
			InitializeComponent();
		}
	}
}

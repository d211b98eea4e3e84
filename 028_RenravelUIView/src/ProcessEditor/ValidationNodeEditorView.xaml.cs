/*
 * Exposes the control's DataContext as a typed view model and raises a change notification only
 * when a different model is assigned.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
	public partial class ValidationNodeEditorView : ViewUserControlBase, IValidationNodeEditorView
	{
		public IValidationNodeEditorViewModel ViewModel {
			get {
				return (IValidationNodeEditorViewModel)base.DataContext;
			}
			set {
				// Returning on an equal value avoids resetting DataContext and firing a redundant
				// notification.
				if (object.Equals(ViewModel, value)) {
					return;
				}
				base.DataContext = value;
				OnPropertyChanged("ViewModel");
			}
		}

		public ValidationNodeEditorView()
		{
			InitializeComponent();
		}
	}
}

/*
 * Code-behind for the compatibility editor view. The view model is stored in DataContext, and
 * selection changes bubbling from nested selectors are stopped at the tab control.
 */
namespace Renravel.UI.View.ViewElementCompatibilityEditor
{
	using System.ComponentModel;
	using System.Windows.Controls;
	using Renravel.Infrastructure.Composition;

	public partial class ViewElementCompatibilityEditorView : ViewUserControlBase, IViewElementCompatibilityEditorView, IView
	{
		public IViewElementCompatibilityEditorViewModel ViewModel
		{
			get
			{
				// The cast throws InvalidCastException if DataContext holds some other type.
				return (IViewElementCompatibilityEditorViewModel)base.DataContext;
			}
			set
			{
				if (object.Equals(ViewModel, value))
				{
					return;
				}
				base.DataContext = value;
				OnPropertyChanged(nameof(ViewModel));
			}
		}

		public ViewElementCompatibilityEditorView()
		{
			InitializeComponent();
		}

		private void OnCompatibleContainerTabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// SelectionChanged is a bubbling routed event, so changes in a list or combo box
			// inside a tab reach this handler too. Only the tab control's own changes are left
			// unhandled.
			if (sender != e.OriginalSource)
			{
				e.Handled = true;
			}
		}
	}
}

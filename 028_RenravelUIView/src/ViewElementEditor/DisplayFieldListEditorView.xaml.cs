/*
 * Code-behind for the display-field list editor, which keeps its view model in the DataContext and
 * raises a ViewModel change notification only when a different instance is assigned.
 */
using System.Diagnostics.CodeAnalysis;
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
	[SuppressMessage ("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	public partial class DisplayFieldListEditorView : ViewUserControlBase, IDisplayFieldListEditorView
	{
		public IDisplayFieldListEditorViewModel ViewModel
		{
			get
			{
				// Yields null when the DataContext holds anything other than an
				// IDisplayFieldListEditorViewModel.
				return DataContext as IDisplayFieldListEditorViewModel;
			}
			set
			{
				if (Equals(ViewModel, value))
				{
					return;
				}
				DataContext = value;
				OnPropertyChanged(() => ViewModel);
			}
		}

		public DisplayFieldListEditorView ()
		{
			InitializeComponent ();
		}
	}
}

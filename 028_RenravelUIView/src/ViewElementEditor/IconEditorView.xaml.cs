/*
 * Code-behind for the icon editor view, which keeps its view model in the DataContext and raises a
 * ViewModel change notification only when a different instance is assigned.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ViewElementEditor
{
	/// <summary>
	/// Interaction logic for IconEditorView.xaml
	/// </summary>
	public partial class IconEditorView : ViewUserControlBase, IIconEditorView
	{
		public IIconEditorViewModel ViewModel
		{
			get
			{
				return DataContext as IIconEditorViewModel;
			}
			set
			{
				if (Equals (ViewModel, value))
				{
					return;
				}
				DataContext = value;
				OnPropertyChanged(() => ViewModel);
			}
		}

		public IconEditorView ()
		{
			InitializeComponent ();
		}
	}
}

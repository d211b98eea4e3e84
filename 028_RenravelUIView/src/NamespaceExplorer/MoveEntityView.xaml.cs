/*
 * Code-behind for the move-entity view, whose view model is simply whatever object is its
 * DataContext.
 */
using Renravel.Infrastructure.Composition;
using Renravel.Infrastructure.Navigation;


namespace Renravel.UI.View.NamespaceExplorer
{
	/// <summary>
	/// Interaction logic for MoveEntityView.xaml
	/// </summary>
	public partial class MoveEntityView : ViewUserControlBase, IMoveEntityView
	{
		public IMoveEntityViewModel ViewModel
		{
			get => (IMoveEntityViewModel) DataContext;
			set
			{
				// Assigning the same view model again returns early, so bindings get no redundant
				// change notification.
				if (Equals(ViewModel, value))
				{
					return;
				}
				DataContext = value;
				OnPropertyChanged(() => ViewModel);
			}
		}

		public MoveEntityView()
		{
			InitializeComponent();
		}
	}
}

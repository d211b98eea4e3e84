/*
 * Code-behind for the service address list view. Its ViewModel property is the control's
 * DataContext cast to the list view model interface. Assigning a different value swaps the
 * DataContext and raises a notification.
 */
namespace Renravel.UI.View.ServiceReferenceEditor
{
	using Renravel.Infrastructure.Composition;
	using System.Runtime.CompilerServices;

	public partial class ServiceReferenceDetailListEditorView : ViewUserControlBase, IServiceReferenceDetailListEditorView
	{
		public IServiceReferenceDetailListEditorViewModelBase ViewModel
		{
			get
			{
				return (IServiceReferenceDetailListEditorViewModelBase)this.DataContext;
			}

			set
			{
				if (Equals(ViewModel, value))
				{
					return;
				}

				this.DataContext = value;
				this.OnPropertyChanged(nameof(this.ViewModel));
			}
		}

		public ServiceReferenceDetailListEditorView()
		{
			InitializeComponent();
		}
	}
}

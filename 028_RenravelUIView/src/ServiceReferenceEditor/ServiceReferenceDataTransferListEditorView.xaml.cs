/*
 * Code-behind for the data transfer list editor view: its ViewModel property is stored in the
 * DataContext and is then handed on to the inner list control.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	/// <summary>
	/// Interaction logic for ServiceReferenceDataTransferListEditorView.xaml
	/// </summary>
	public partial class ServiceReferenceDataTransferListEditorView : ViewUserControlBase, IServiceReferenceDataTransferListEditorView
	{
		public ServiceReferenceDataTransferListEditorView()
		{
			InitializeComponent();
		}
		public IServiceReferenceDataTransferListEditorViewModelBase ViewModel
		{
			get => (IServiceReferenceDataTransferListEditorViewModelBase)DataContext;
			set
			{
				// An equal view model returns early, so the DataContext and the inner control stay
				// as they are.
				if (Equals(ViewModel, value)) return;
				DataContext = value;
				// The value is read back through the getter, so the inner control gets the same
				// object that was just stored as the DataContext.
				ServiceReferenceDataTransferListEditorControl.ViewModel = this.ViewModel;
			}
		}
	}
}

/*
 * Code-behind for a process-list editor view that keeps its view model in DataContext and raises a
 * change notification when the view model is replaced.
 */
using System.Windows;

using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ServiceReferenceEditor
{
	public partial class ServiceReferenceProcessListEditorView : ViewUserControlBase, IServiceReferenceProcessListEditorView
	{
		public IServiceReferenceProcessListEditorViewModelBase ViewModel
		{
			get { return (IServiceReferenceProcessListEditorViewModelBase) DataContext; }
			set
			{
				// Skipping equal assignments avoids resetting DataContext and raising a redundant
				// change notification.
				if (Equals(ViewModel, value))
				{
					return;
				}
				DataContext = value;
				OnPropertyChanged(() => ViewModel);
			}
		}

		public ServiceReferenceProcessListEditorView()
		{
			InitializeComponent();
		}
	}
}

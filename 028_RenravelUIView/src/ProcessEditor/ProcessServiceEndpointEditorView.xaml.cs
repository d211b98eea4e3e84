/*
 * A WPF view that stores its view model in DataContext and tells the base class when a different
 * view model is assigned.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
	/// <summary>
	/// Interaction logic for ProcessServiceEndpointEditorView.xaml
	/// </summary>
	public partial class ProcessServiceEndpointEditorView : ViewUserControlBase, IProcessServiceEndpointEditorView
	{
		public IProcessServiceEndpointEditorViewModel ViewModel
		{
			get => (IProcessServiceEndpointEditorViewModel) DataContext;
			set
			{
				// Assigning an equal view model returns early, so OnViewModelChanged runs only on
				// a real change.
				if (Equals(ViewModel, value))
				{
					return;
				}

				DataContext = value;
				OnViewModelChanged(ViewModel);
			}
		}

		public ProcessServiceEndpointEditorView()
		{
			InitializeComponent();
		}
	}
}

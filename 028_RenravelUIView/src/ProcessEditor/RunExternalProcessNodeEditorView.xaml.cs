/*
 * WPF view for the run-external-process node editor. ViewModel is read from and stored in
 * DataContext, and assigning a different instance calls OnViewModelChanged with null.
 */
using Renravel.Infrastructure.Composition;

namespace Renravel.UI.View.ProcessEditor
{
	public partial class RunExternalProcessNodeEditorView : ViewUserControlBase,
		IRunExternalProcessNodeEditorView
	{
		public new IRunExternalProcessNodeEditorViewModel ViewModel
		{
			get => (IRunExternalProcessNodeEditorViewModel)DataContext;
			set
			{
				if(ReferenceEquals(ViewModel, value)) return;
				DataContext = value;
				OnViewModelChanged(null);
			}
		}

		public RunExternalProcessNodeEditorView()
            : base()
		{
			InitializeComponent();
		}
	}
}

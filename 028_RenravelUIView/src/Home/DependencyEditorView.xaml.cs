namespace Renravel.UI.View.Home
{
	/// <summary>
	/// Interaction logic for DependencyEditorView.xaml.
	/// </summary>
	public partial class DependencyEditorView : IDependencyEditorView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DependencyEditorView" /> class.
		/// </summary>
		public DependencyEditorView()
		{
			InitializeComponent();
		}
	}
}

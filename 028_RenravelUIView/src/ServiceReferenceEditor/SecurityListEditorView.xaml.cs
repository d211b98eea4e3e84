namespace Renravel.UI.View.ServiceReferenceEditor
{
	/// <summary>
	/// Interaction logic for SecurityListEditorView.xaml.
	/// </summary>
	public partial class SecurityListEditorView : ISecurityListEditorView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SecurityListEditorView" /> class.
		/// </summary>
		public SecurityListEditorView()
		{
			InitializeComponent();
		}
	}
}

namespace Renravel.UI.View.ProjectChooser
{
	/// <summary>
	/// Interaction logic for OpenProjectView.xaml.
	/// </summary>
	public partial class OpenProjectView : IOpenProjectView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="OpenProjectView" /> class.
		/// </summary>
		public OpenProjectView()
		{
			InitializeComponent();
		}
	}
}

namespace Renravel.UI.View.Settings
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml.
	/// </summary>
	public partial class SettingsView : ISettingsView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsView" /> class.
		/// </summary>
		public SettingsView()
		{
			InitializeComponent();
		}
	}
}

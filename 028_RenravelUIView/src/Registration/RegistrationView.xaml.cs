namespace Renravel.UI.View.Registration
{
	/// <summary>
	/// Interaction logic for the registration form.
	/// </summary>
	public partial class RegistrationView : IRegistrationView
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RegistrationView" /> class.
		/// </summary>
		public RegistrationView()
		{
			InitializeComponent();
		}
	}
}

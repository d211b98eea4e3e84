namespace VelroLor.Views
{
    /// <summary>
    /// Interaction logic for UserRegistrationPage.xaml
    /// </summary>
    public partial class UserRegistrationPage
    {
        /// <summary>
        /// Code-behind only; behaviour lives in UserRegistrationPageViewModel.
        /// </summary>
        public UserRegistrationPage() => InitializeComponent();
    }
}

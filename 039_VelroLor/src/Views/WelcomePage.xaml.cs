namespace VelroLor.Views
{
    /// <summary>
    /// Interaction logic for WelcomePage.xaml
    /// </summary>
    public partial class WelcomePage
    {
        /// <summary>
        /// Code-behind only; behaviour lives in WelcomePageViewModel.
        /// </summary>
        public WelcomePage() => InitializeComponent();
    }
}

namespace VelroLor.Views
{
    /// <summary>
    /// Interaction logic for InstallationSettingsPage.xaml
    /// </summary>
    public partial class InstallationSettingsPage
    {
        /// <summary>
        /// Code-behind only; behaviour lives in InstallationSettingsPageViewModel.
        /// </summary>
        public InstallationSettingsPage() => InitializeComponent();
    }
}

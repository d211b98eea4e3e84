namespace VelroLor.Views
{
    /// <summary>
    /// Interaction logic for LicensePage.xaml
    /// </summary>
    public partial class LicensePage
    {
        /// <summary>
        /// Code-behind only; behaviour lives in LicensePageViewModel.
        /// </summary>
        public LicensePage() => InitializeComponent();
    }
}

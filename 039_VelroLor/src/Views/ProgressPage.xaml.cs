namespace VelroLor.Views
{
    /// <summary>
    /// Interaction logic for ProgressPage.xaml
    /// </summary>
    public partial class ProgressPage
    {
        /// <summary>
        /// Code-behind only; behaviour lives in ProgressPageViewModel.
        /// </summary>
        public ProgressPage() => InitializeComponent();
    }
}

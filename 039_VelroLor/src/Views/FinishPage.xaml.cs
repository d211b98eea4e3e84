namespace VelroLor.Views
{
    /// <summary>
    /// Interaction logic for FinishPage.xaml
    /// </summary>
    public partial class FinishPage
    {
        /// <summary>
        /// Code-behind only; behaviour lives in the completed page view models.
        /// </summary>
        public FinishPage() => InitializeComponent();
    }
}

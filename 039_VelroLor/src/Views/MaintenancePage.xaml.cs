namespace VelroLor.Views
{
    /// <summary>
    /// Interaction logic for MaintenancePage.xaml
    /// </summary>
    public partial class MaintenancePage
    {
        public MaintenancePage() => InitializeComponent();
    }
}

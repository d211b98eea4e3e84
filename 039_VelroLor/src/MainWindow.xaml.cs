namespace VelroLor
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Code-behind only; the window content comes from the active wizard page.
        /// </summary>
        public MainWindow() => InitializeComponent();
    }
}

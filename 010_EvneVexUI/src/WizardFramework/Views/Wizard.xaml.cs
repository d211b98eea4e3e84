using EvneVex.UI.Controls;

namespace EvneVex.UI.WizardFramework.Views
{
    /// <summary>
    /// Interaction logic for Wizard.xaml
    /// </summary>
    public partial class Wizard : EvneVexUserControl
    {
        public Wizard()
        {
            // Loads Wizard.xaml; the view has no content until this call.
            this.InitializeComponent();
        }
    }
}

/*
 * Maintenance wizard that holds one maintenance page, makes it active as soon as it is built, and
 * keeps the given sequence.
 */
using VelroLor.Sequences;

namespace VelroLor.ViewModels
{
    public class MaintenanceWizardViewModel : BundleUIWizardViewModel
    {
        public MaintenanceWizardViewModel(IBundleUIEvents bundleUIEvents, MaintenanceSequence sequence) : base(
            bundleUIEvents)
        {
            Sequence = sequence;
            MaintenancePage = new MaintenancePageViewModel(this);
            Pages.Add(MaintenancePage);

            ActivePage = MaintenancePage;
        }

        public MaintenanceSequence Sequence { get; }

        public MaintenancePageViewModel MaintenancePage { get; }
    }
}

/*
 * License page whose Next button reads as accept and whose document is loaded as RTF from a
 * resource string.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Documents;
using VelroLor.Resources;

namespace VelroLor.ViewModels
{
    internal class LicensePageViewModel : BundleUIWizardPageViewModel<InstallWizardViewModel>
    {
        internal LicensePageViewModel(InstallWizardViewModel wizard) : base(wizard)
        {
            Title = "Subscription Agreement";
        }

        public override string NextButtonText => Localisation.Wizard_AcceptButtonText;

        public FlowDocument LicenseDocument
        {
            get
            {
                // Each read builds a new 10-point document; the stream is disposed once the RTF is
                // loaded into it.
                using (var stream = new MemoryStream(Encoding.Default.GetBytes(Resources.Resources.License)))
                {
                    var flowdoc = new FlowDocument {FontSize = 10};
                    var textRange = new TextRange(flowdoc.ContentStart, flowdoc.ContentEnd);
                    textRange.Load(stream, DataFormats.Rtf);

                    return flowdoc;
                }
            }
        }
    }
}

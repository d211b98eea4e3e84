/*
 * Editor view model for data transfer definitions reached as external references. It takes all of
 * its behaviour from DataTransferEditorViewModel and only overrides IsTargetNamespaceAvailable,
 * whose getter returns true.
 */
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Navigation;

namespace Renravel.UI.View.DataTransferEditor
{
    public class ExternalReferenceDataTransferEditorViewModel : DataTransferEditorViewModel, IExternalReferenceDataTransferEditorViewModel
    {
        public override bool IsTargetNamespaceAvailable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return true; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExternalReferenceDataTransferEditorViewModel(IDataTransferEditorView view)
            : base(view)
        {
        }
    }
}

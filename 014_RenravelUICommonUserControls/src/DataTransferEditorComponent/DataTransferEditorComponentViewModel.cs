/*
 * Abstract base view model for editing an IDataTransferDefinition. It hands the view to the
 * generic editor base and sets DisplayAsTab to false by default.
 */
using System.Runtime.CompilerServices;
using Renravel.Infrastructure.Composition;
using MiriRa.DataTransfer;

namespace Renravel.UI.Common.UserControls.DataTransferEditorComponent
{
    public abstract class DataTransferEditorComponentViewModel : ModelEditorComponentViewModel<IDataTransferDefinition>, IDataTransferEditorComponentViewModel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected DataTransferEditorComponentViewModel(IView view) : base(view: view)
        {
            DisplayAsTab = false;
        }
    }
}

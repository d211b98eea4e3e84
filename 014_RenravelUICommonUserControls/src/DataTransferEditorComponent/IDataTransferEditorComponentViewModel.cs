/*
 * View model contract of a model editor component over data transfer definitions.
 */
using MiriRa.DataTransfer;

namespace Renravel.UI.Common.UserControls.DataTransferEditorComponent
{
    public interface IDataTransferEditorComponentViewModel : IModelEditorComponentViewModel<IDataTransferDefinition>
    {
    }
}

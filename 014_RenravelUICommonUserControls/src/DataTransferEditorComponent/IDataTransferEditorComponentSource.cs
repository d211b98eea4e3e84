using MiriRa.DataTransfer;

namespace Renravel.UI.Common.UserControls.DataTransferEditorComponent
{
    /// <summary>
    /// The editor a datatransfer editor component edits for.
    /// </summary>
    public interface IDataTransferEditorComponentSource : IModelEditorComponentSource<IDataTransferDefinition>
    {
    }
}

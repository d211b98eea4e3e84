namespace Renravel.UI.View.DataTransferEditor
{
    using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
    using Renravel.UI.View.EntityEditor;
    using MiriRa.DataTransfer;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="DataTransferTagListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IDataTransferTagListEditorViewModel : ITagListEditorViewModel<IDataTransferDefinition>
    {

    }
}

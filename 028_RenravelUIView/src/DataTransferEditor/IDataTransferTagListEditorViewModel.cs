namespace Renravel.UI.View.DataTransferEditor
{
    using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
    using Renravel.UI.View.EntityEditor;
    using MiriRa.DataTransfer;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the data transfer tag list editor
    /// </summary>
    public interface IDataTransferTagListEditorViewModel : ITagListEditorViewModel<IDataTransferDefinition>
    {

    }
}

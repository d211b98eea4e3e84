namespace Renravel.UI.View.DataTransferEditor
{
    using Renravel.Infrastructure.Composition;
    using MiriRa.DataTransfer;
    using Renravel.UI.View.EntityEditor;

    /// <summary>
    /// Defines the view model for the data transfer behavior list editor
    /// </summary>
    public interface IDataTransferBehaviorListEditorViewModel : IBehaviorListEditorViewModel<IDataTransferDefinition>
    {

    }
}

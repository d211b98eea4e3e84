namespace Renravel.UI.View.DataTransferEditor
{
    using Renravel.Infrastructure.Composition;
    using MiriRa.DataTransfer;
    using Renravel.UI.View.EntityEditor;

    /// <summary>
    /// The members of <see cref="DataTransferBehaviorListEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IDataTransferBehaviorListEditorViewModel : IBehaviorListEditorViewModel<IDataTransferDefinition>
    {

    }
}

namespace Renravel.UI.View.DataTransferEditor
{
    using Renravel.Common;
    using MiriRa.Entity;
    using Renravel.UI.View.EntityEditor;
    using Renravel.UI.Common.UserControls.DataTransferEditorComponent;
    using MiriRa.DataTransfer;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.Navigation;
    using MiriRa;
    using MiriRa.TypeDefinition;
    using Renravel.Infrastructure.UserInterface;

    /// <summary>
    /// Defines the view model for the data transfer property list editor
    /// </summary>
    public interface IDataTransferPropertyListEditorViewModel : IPropertyListEditorViewModel<IDataTransferDefinition>
    {

    }
}

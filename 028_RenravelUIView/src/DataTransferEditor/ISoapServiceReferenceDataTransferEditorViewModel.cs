namespace Renravel.UI.View.DataTransferEditor
{
    using System.Windows;
    using Renravel.Infrastructure.Navigation;
    using MiriRa;
    using MiriRa.DataTransfer;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// Defines the view model for the data transfer editor of a SOAP service reference
    /// </summary>
    public interface ISoapServiceReferenceDataTransferEditorViewModel : IDataTransferEditorViewModel
    {

    }
}

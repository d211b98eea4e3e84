namespace Renravel.UI.View.DataTransferEditor
{
    using System.Windows;
    using Renravel.Infrastructure.Navigation;
    using MiriRa;
    using MiriRa.DataTransfer;
    using Renravel.UI.View.EntityEditor;
    using Renravel.Infrastructure.Composition;

    /// <summary>
    /// The members of <see cref="GrpcServiceReferenceDataTransferEditorViewModel"/> its view and callers use.
    /// </summary>
    public interface IGrpcServiceReferenceDataTransferEditorViewModel : IDataTransferEditorViewModel
    {

    }
}

/*
 * Declares an editor component listing a service reference's data transfer definitions. It has
 * commands to add one, and to delete or navigate to a given one. TModelDefinition must be a class
 * implementing IServiceReferenceDefinition.
 */
using MiriRa.WebService;
using MiriRa.DataTransfer;
using Prism.Commands;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IServiceReferenceDataTransferListEditorViewModel<TModelDefinition>
        : IServiceReferenceEditorComponentViewModel<TModelDefinition>, IServiceReferenceDataTransferListEditorViewModelBase
        where TModelDefinition : class, IServiceReferenceDefinition
    {
        DelegateCommand AddDataTransferCommand { get; set; }

        DelegateCommand<IDataTransferDefinition> DeleteDataTransferCommand { get; set; }

        DelegateCommand<IDataTransferDefinition> NavigateToDataTransferCommand { get; set; }
    }
}

/*
 * Declares an editor component listing a service reference's addresses, with commands to add one
 * and to edit, delete or refresh a given IServiceAddress.
 */
using MiriRa.Common;
using MiriRa.WebService;
using Prism.Commands;

namespace Renravel.UI.View.ServiceReferenceEditor
{
    public interface IServiceReferenceDetailListEditorViewModel<TModelDefinition>
        : IServiceReferenceEditorComponentViewModel<TModelDefinition>,
        IServiceReferenceDetailListEditorViewModelBase
        where TModelDefinition : class, IServiceReferenceDefinition
    {
        DelegateCommand AddServiceAddressCommand { get; set; }

        DelegateCommand<IServiceAddress> EditServiceAddressCommand { get; set; }

        DelegateCommand<IServiceAddress> DeleteServiceAddressCommand { get; set; }

        DelegateCommand<IServiceAddress> RefreshServiceAddressCommand { get; set; }

        /// <summary>
        /// States whether more than one service address is permitted; the interface only carries
        /// the flag, so any limit is up to the implementation.
        /// </summary>
        bool AllowMultipleServiceAddresses { get; set; }
    }
}

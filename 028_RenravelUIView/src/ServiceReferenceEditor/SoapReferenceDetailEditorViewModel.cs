/*
 * Decides when the OK command of the SOAP service-address detail editor is enabled. It requires a
 * name, an address and an unlocked source editor, and rejects a name already used among the
 * model's service addresses.
 */
namespace Renravel.UI.View.ServiceReferenceEditor
{
    using System;
    using Renravel.Common;
    using Renravel.Infrastructure;
    using Renravel.Infrastructure.Composition;
    using Renravel.Infrastructure.UserInterface;
    using MiriRa.WebService;

    public class SoapReferenceDetailEditorViewModel : ServiceReferenceDetailEditorViewModel<ISoapServiceReferenceDefinition>, ISoapReferenceDetailEditorViewModel
    {
        public SoapReferenceDetailEditorViewModel(IServiceReferenceDetailEditorView view)
            : base(view)
        {
        }

        protected override bool CanExecuteOkCommand()
        {
            if (Name.IsEmpty() || Address.IsEmpty() || SourceEditor.IsLocked)
            {
                return false;
            }

            // When an existing address is being edited, its Id is passed to the duplicate check. A
            // new address, with ServiceAddress null, is checked by name alone.
            return ServiceAddress != null
                ? !SoapServiceReferenceDefinitionService.Current.IsDuplicateServiceAddressName(ModelDefinition.ServiceAddresses, Name, ServiceAddress.Id)
                : !SoapServiceReferenceDefinitionService.Current.IsDuplicateServiceAddressName(ModelDefinition.ServiceAddresses, Name);
        }
    }
}

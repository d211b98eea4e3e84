/*
 * Adds SOAP-specific operations to the generic service reference definition service. It can build
 * a reference for a model identifier that has no match in a library, and fetch service information
 * for an address identifier and address. It can also list a reference's process definitions within
 * an operating context.
 */
using System.Collections.Generic;

using Renravel.Common.Identifiers;
using Renravel.Common.Utility.ExternalBehavior.SoapService;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.WebService
{
    public interface ISoapServiceReferenceDefinitionService : IServiceReferenceDefinitionService<ISoapServiceReferenceDefinition>
    {
        ISoapServiceReferenceDefinition CreateMissingSoapServiceReference(Identifier missingModelId, LibraryDco libraryDco);
        /// <summary>
        /// Callers that leave out force pass false.
        /// </summary>
        SoapServiceInformation RetrieveSoapServiceInformation(ISoapServiceReferenceDefinition soapServiceReferenceDefinition,
            Identifier serviceAddressId, string address, bool force = false);
        IList<ISoapServiceProcessDefinition> RetrieveSoapServiceProcesses(IOperatingContext operatingContext, ISoapServiceReferenceDefinition soapServiceReferenceDefinition);
    }
}

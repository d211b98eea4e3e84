/*
 * Carries the shared state of one run that generates data transfer definitions from a SOAP method:
 * the service, the method and its reference, the operating context, dependency and requeue maps,
 * maps from definitions to SOAP entities, and error and warning lists. The constructor creates
 * every collection except DependencyMap as empty, and DependencyMap stays null until it is
 * assigned.
 */
using System.Collections.Generic;
using System.Linq;
using MiriRa.BoundedContext;
using MiriRa.DataTransfer;
using SoapService = Renravel.Common.Utility.ExternalBehavior.SoapService;

namespace MiriRa.WebService;

public class SoapDataTransferGenerationContext
{
    public SoapDataTransferGenerationContext()
    {
        RequeuedItems = new Dictionary<SoapService.SoapEntity, int>();
        GeneratedDataTransferMap = new Dictionary<IDataTransferDefinition, SoapService.SoapEntity>();
        // Keyed by the concrete DataTransferDefinition, unlike GeneratedDataTransferMap, which is
        // keyed by the interface.
        InitializedDataTransferMap = new Dictionary<DataTransferDefinition, SoapService.SoapEntity>();
        Errors = new List<string>();
        Warnings = new List<string>();
    }

    public SoapService.SoapServiceInformation ServiceInformation { get; set; }
    public SoapService.SoapMethod Method { get; set; }
    public IServiceReferenceDefinition ServiceReference { get; set; }
    public IOperatingContext OperatingContext { get; set; }
    public IDictionary<SoapService.SoapEntity, HashSet<SoapService.SoapEntity>> DependencyMap { get; set; }
    public IDictionary<SoapService.SoapEntity, int> RequeuedItems { get; private set; }
    /// <summary>
    /// Queried once through DataTransferDefinitionService.Current for ServiceReference within
    /// OperatingContext on first read, then cached, so both must be set before the first read;
    /// later changes to them do not refresh the list.
    /// </summary>
    public IList<IDataTransferDefinition> ExistingDataTransfers { get => _existingDataTransfers ?? (_existingDataTransfers = DataTransferDefinitionService.Current.FindDefinitionsForOriginator(ServiceReference, null, OperatingContext).ToList()); }
    public IDictionary<DataTransferDefinition, SoapService.SoapEntity> InitializedDataTransferMap { get; private set; }
    public IDictionary<IDataTransferDefinition, SoapService.SoapEntity> GeneratedDataTransferMap { get; private set; }
    public List<string> Errors { get; private set; }
    public List<string> Warnings { get; private set; }
    public bool IsRenravelWebService { get; set; }

    private IList<IDataTransferDefinition> _existingDataTransfers;
}

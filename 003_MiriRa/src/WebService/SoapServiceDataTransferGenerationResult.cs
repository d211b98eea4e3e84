/*
 * Packages the outcome of a generation run: the dependency map, the map from generated definitions
 * to SOAP entities, and the error and warning lists. The constructor stores the references it is
 * given without copying them, and the private setters stop reassignment from outside, though the
 * collections themselves stay mutable.
 */
using System.Collections.Generic;
using MiriRa.DataTransfer;
using SoapService = Renravel.Common.Utility.ExternalBehavior.SoapService;

namespace MiriRa.WebService;

public class SoapServiceDataTransferGenerationResult
{
    /// <summary>
    /// No argument is checked, so any of them may be null.
    /// </summary>
    public SoapServiceDataTransferGenerationResult(IDictionary<SoapService.SoapEntity, HashSet<SoapService.SoapEntity>> dependencyMap, IDictionary<IDataTransferDefinition, SoapService.SoapEntity> generatedDataTransferMap, IList<string> errors, IList<string> warnings)
    {
        DependencyMap = dependencyMap;
        GeneratedDataTransferMap = generatedDataTransferMap;
        Errors = errors;
        Warnings = warnings;
    }

    public IDictionary<IDataTransferDefinition, SoapService.SoapEntity> GeneratedDataTransferMap { get; private set; }
    public IDictionary<SoapService.SoapEntity, HashSet<SoapService.SoapEntity>> DependencyMap { get; private set; }
    public IList<string> Errors { get; private set; }
    public IList<string> Warnings { get; private set; }
}

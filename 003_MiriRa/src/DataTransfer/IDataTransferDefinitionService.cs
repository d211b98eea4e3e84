/*
 * Joins the inheritance service and the typed model service for data transfer definitions. It adds
 * its own members for creating a definition under a given missing-model identifier, analysing
 * property dependencies across libraries, and finding ancestors and originators. It also orders
 * definitions by inheritance and lists the types specific to data transfers.
 */
#region

using System.Collections.Generic;
using System.Collections.ObjectModel;
using Renravel.Common.Identifiers;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;

#endregion

namespace MiriRa.DataTransfer
{
    public interface IDataTransferDefinitionService : IInheritanceService<IDataTransferDefinition>,
        IPropertiesProviderModelDefinitionServiceBase<IDataTransferDefinition>
    {
        /// <summary>
        /// The base model is optional and defaults to null.
        /// </summary>
        IDataTransferDefinition CreateMissingDataTransfer(Identifier missingModelId, LibraryDco libraryDco,
            IModelDefinition baseModelDefinition = null);

        DataTransferDependencyAnalysisResult EvaluateDataTransferPropertyDependencies(
            IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext);

        IEnumerable<IDataTransferDefinition> FindAncestors(IDataTransferDefinition dataTransfer);

        IEnumerable<IDataTransferDefinition> FindDefinitionsForOriginator(
            IDataTransferOriginatorDefinition originator, IDataTransferDefinition excludedDataTransfer,
            IOperatingContext operatingContext);

        /// <summary>
        /// The identifier comes back through the out parameter, alongside the returned originator.
        /// </summary>
        IDataTransferOriginatorDefinition FindOriginator(ModelDefinitionDco modelDefinitionDco,
            out Identifier originatorId);

        IList<IDataTransferDefinition> RetrieveModelsInInheritanceOrder(
            IEnumerable<IDataTransferDefinition> dataTransferDefinitions);

        ObservableCollection<ITypeDefinition> RetrieveDataTransferSpecificTypes(IOperatingContext operatingContext);
    }
}

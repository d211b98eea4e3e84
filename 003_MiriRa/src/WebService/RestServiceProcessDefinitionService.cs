using MiriRa.TypeDefinition;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.RestService;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.Taxonomy;

namespace MiriRa.WebService
{
    /// <summary>
    /// Used to define a REST service.
    /// </summary>
    [Singleton]
    public class RestServiceProcessDefinitionService
        : ModelDefinitionServiceBase<IRestServiceProcessDefinition>, IRestServiceProcessDefinitionService
    {
        private readonly Dictionary<string, string> standardStandardDataTransferTypes;
        private readonly Dictionary<string, string> standardCustomDataTransferTypes;
        private readonly object idLock = new object();
        private readonly ConcurrentDictionary<Identifier, IRestServiceProcessDefinition> missingRestServiceProcessLookup;
        private readonly IRestServiceProcessDefinitionXmlSerializer restServiceProcessDefinitionXmlSerializer;
        private int nextMissingRestServiceProcessId = 0;

        #region Singleton

        /// <summary>
        /// Retrieve an instance From the Service Locator.
        /// </summary>
        public static IRestServiceProcessDefinitionService Current
        {
            get { return ServiceFactory.Current.GetSingleton<IRestServiceProcessDefinitionService>(); }
        }

        #endregion

        #region Properties

        /// <summary>
        /// The model type handled by this service.
        /// </summary>
        public override ModelType ModelType
        {
            get { return ModelType.RestServiceProcess; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="restServiceProcessDefinitionXmlSerializer">The restService reference definition XML serializer.</param>
        public RestServiceProcessDefinitionService(IRestServiceProcessDefinitionXmlSerializer restServiceProcessDefinitionXmlSerializer)
        {
            this.restServiceProcessDefinitionXmlSerializer = restServiceProcessDefinitionXmlSerializer;
            this.missingRestServiceProcessLookup = new ConcurrentDictionary<Identifier, IRestServiceProcessDefinition>();

            this.standardStandardDataTransferTypes = new Dictionary<string, string>()
            {
                { "int", "Integer" },
                { "long", "Integer" },
                { "string", "Text" },
                { "decimal", "Decimal" },
                { "double", "Decimal" },
                { "date", "Date" },
                { "datetime", "Date" },
                { "bool", "YesNoQuestion" }
            };

            this.standardCustomDataTransferTypes = new Dictionary<string, string>()
            {
                { "currency", "Currency" },
                { "nullablecurrency", "Currency" }
            };

            // The subscription lives as long as this singleton, which is also why the handler is
            // an instance method.
            ProjectLoadBeginEvent.SubscribeUsing(OnProjectLoadBegin);
        }

        #endregion

        #region Publics

        /// <summary>
        /// Match up a processDefinition to a RestMethod.
        /// </summary>
        /// <param name="serviceInformation">Service Information from the applications PRD.</param>
        /// <param name="serviceProcessDefinition">Process Definition to match against a restProcess.</param>
        public RestMethod FindReferencedRestMethod(RestServiceInformation serviceInformation, IRestServiceProcessDefinition serviceProcessDefinition)
        {
            try
            {
                // All three keys must be set; a partly defined process returns null instead of
                // matching on fewer fields.
                if (serviceProcessDefinition.RestCategory.IsNotEmpty() && serviceProcessDefinition.HttpMethod.IsNotEmpty() && serviceProcessDefinition.Path.IsNotEmpty())
                {
                    // The first method that matches on category, HTTP method and path wins.
                    return serviceInformation.RestMethods.FirstOrDefault(restMethod => restMethod.Category == serviceProcessDefinition.RestCategory && restMethod.HttpMethod == serviceProcessDefinition.HttpMethod && restMethod.Path == serviceProcessDefinition.Path);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding referenced REST method for Service Process [{0}]", serviceProcessDefinition);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Generate the data transfer definitions from the REST method.
        /// </summary>
        /// <param name="restMethod">The REST method to generate the data transfers.</param>
        /// <param name="serviceReference">The service being processed.</param>
        /// <param name="serviceInformation">Metadata to determine the assemblies the rest methods will be produced in.</param>
        /// <param name="operatingContext">The explicit operating context.</param>
        /// <returns>Generation result containing the successfully generated data transfers.</returns>
        public RestServiceDataTransferGenerationResult GenerateDataTransferDefinitions(RestMethod restMethod, IServiceReferenceDefinition serviceReference, RestServiceInformation serviceInformation, IOperatingContext operatingContext)
        {
            try
            {
                var context = new RestDataTransferGenerationContext()
                {
                    Method = restMethod,
                    ServiceInformation = serviceInformation,
                    ServiceReference = serviceReference,
                    OperatingContext = operatingContext,
                    IsRenravelWebService = IsRenravelWebServiceDetected(restMethod, serviceInformation)
                };

                // The dependency map has to be filled before generation, since generation walks
                // only its keys.
                CalculateDependencyMap(context);

                return GenerateDataTransferDefinitions(context);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether Renravel Web Service is detected");
                throw;
            }
        }

        /// <summary>
        /// Determine the rest inputs for a REST method.
        /// </summary>
        /// <param name="restMethod">Processed REST method.</param>
        /// <param name="processParameterType">The type of parameters to process.</param>
        /// <param name="serviceInformation">The service information.</param>
        public IList<RestProperty> DetermineInputs(RestMethod restMethod, RestProcessParameterType processParameterType, RestServiceInformation serviceInformation)
        {
            try
            {
                IList<RestProperty> result = null;

                if (restMethod != null && serviceInformation != null)
                {
                    switch (processParameterType)
                    {
                        case RestProcessParameterType.Content:
                            result = restMethod.ContentInputs;
                            break;
                        case RestProcessParameterType.Form:
                            result = restMethod.FormInputs;
                            break;
                        case RestProcessParameterType.Query:
                            result = restMethod.QueryInputs;
                            break;
                        case RestProcessParameterType.Path:
                            result = restMethod.PathInputs;
                            break;
                        case RestProcessParameterType.Header:
                            result = restMethod.HeaderInputs;
                            break;
                    }

                    // When the parameter type matches no case, result stays null and null is
                    // returned.
                    if (result.IsNotEmpty())
                    {
                        if (IsRenravelWebServiceDetected(restMethod, serviceInformation))
                        {
                            if (processParameterType == RestProcessParameterType.Query)
                            {
                                // A new list is built so the method's own QueryInputs list is left
                                // unchanged.
                                result = result.Where(property => !property.Name.Equals("IsEvent", StringComparison.OrdinalIgnoreCase)).ToList();
                            }

                            // A Renravel request wrapper input is replaced by the properties of
                            // its matching entity, so the wrapper's fields become the inputs.
                            var restInput = result.FirstOrDefault(param => param.Name.EndsWith("ProcessRequestWrapper"));

                            if (restInput != null && serviceInformation.RestEntities.IsNotEmpty())
                            {
                                var entity = serviceInformation.RestEntities.FirstOrDefault(restEntity => restEntity.Name == restInput.Type);

                                if (entity != null)
                                {
                                    result = entity.RestProperties;
                                }
                            }
                        }

                        if (serviceInformation.RestEnumerations.IsNotEmpty())
                        {
                            // The property objects are shared with the service information, so
                            // this rewrites the type on the source metadata too, and later calls
                            // see the enumeration's underlying type.
                            foreach (var property in result)
                            {
                                var restEnumeration = serviceInformation.RestEnumerations.FirstOrDefault(enumeration => string.Equals(enumeration.Name, property.Type));

                                if (restEnumeration != null)
                                {
                                    // Used additional setter to detect changed enumeration property types.
                                    // Persist with enumeration value names instead of undetermined type names that could be enumeration and/or custom data transfer.
                                    property.Type = restEnumeration.Type;
                                }
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining inputs for Renravel Web Service [{0}]", restMethod != null ? restMethod.Name : string.Empty);
                throw;
            }
        }

        /// <summary>
        /// Determine the rest outputs for a REST method.
        /// </summary>
        /// <param name="restMethod">Processed REST method.</param>
        /// <param name="serviceInformation">The service information.</param>
        public IList<RestProperty> DetermineOutputs(RestMethod restMethod, RestServiceInformation serviceInformation)
        {
            try
            {
                var result = new List<RestProperty>();

                if (restMethod != null && serviceInformation != null)
                {
                    // Outputs replaces the empty list, so this can return null when the method has
                    // no outputs list.
                    result = restMethod.Outputs;

                    if (result.IsNotEmpty())
                    {
                        if (IsRenravelWebServiceDetected(restMethod, serviceInformation))
                        {
                            var restOutput = GetProcessResultOrNull(restMethod);

                            if (restOutput != null && serviceInformation.RestEntities.IsNotEmpty())
                            {
                                var entity = serviceInformation.RestEntities.FirstOrDefault(restEntity => restEntity.Name == restOutput.Type);

                                if (entity != null)
                                {
                                    // Validations and DeletedEntities belong to the process result
                                    // envelope and are not offered as outputs.
                                    result = entity.RestProperties.Where(property => !HasUninterestingName(property)).ToList();
                                }
                            }
                        }

                        if (serviceInformation.RestEnumerations.IsNotEmpty())
                        {
                            foreach (var restProperty in result)
                            {
                                var restEnumeration = serviceInformation.RestEnumerations.FirstOrDefault(enumeration => string.Equals(enumeration.Name, restProperty.Type));

                                if (restEnumeration != null)
                                {
                                    // Used additional setter to detect changed enumeration property types.
                                    // Persist with enumeration value names instead of undetermined type names that could be enumeration and/or custom data transfer.
                                    restProperty.Type = restEnumeration.Type;
                                }
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining outputs for Renravel Web Service [{0}]", restMethod != null ? restMethod.Name : string.Empty);
                throw;
            }
        }

        /// <summary>
        /// Find the entities associated with the input and output parameters.
        /// </summary>
        /// <param name="operatingContext">The explicit operating context.</param>
        /// <returns>Entities associated with the input and output parameters.</returns>
        public IEnumerable<IEntityDefinition> FindParameterEntities(IOperatingContext operatingContext)
        {
            try
            {
                var result = new HashSet<IEntityDefinition>();
                var processes = RetrieveDefinitions(operatingContext).ToList();

                if (processes.IsNotEmpty())
                {
                    foreach (var process in processes)
                    {
                        if (process.InputParameterTypes.IsNotEmpty())
                        {
                            // Inner types are used, so list parameters of entities count as well;
                            // the HashSet removes entities shared by several processes.
                            result.AddRange(process.InputParameterTypes.Values
                                                   .Where(typeDefinition => typeDefinition.InnerTypeDefinition.IsEntity())
                                                   .Select(typeDefinition => typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
                        }

                        if (process.OutputParameterTypes.IsNotEmpty())
                        {
                            result.AddRange(process.OutputParameterTypes.Values
                                                   .Where(typeDefinition => typeDefinition.InnerTypeDefinition.IsEntity())
                                                   .Select(typeDefinition => typeDefinition.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all model definitions");
                throw;
            }
        }

        /// <summary>
        /// Load the model definitions using the explicit operating context.
        /// </summary>
        /// <param name="modelDefinitionDcos">The collection of XML modelDefinition being loaded.</param>
        /// <param name="operatingContext">The explicit operating context.</param>
        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinitionDco in modelDefinitionDcos)
                {
                    IRestServiceProcessDefinition modelDefinition = restServiceProcessDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);

                    if (modelDefinition != null)
                    {
                        ModelDefinitions.Add(modelDefinition.Id, modelDefinition, operatingContext);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "loading restService process definitions");
                throw;
            }
        }

        /// <summary>
        /// Save the model using the explicit operating context.
        /// </summary>
        /// <param name="modelDefinition">The Model Definition containing the model to save.</param>
        /// <param name="operatingContext">The explicit operating context.</param>
        public override void Save(IRestServiceProcessDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(modelDefinition, nameof(modelDefinition));
                // Save takes only immutable definitions; a new definition that gets through is
                // marked immutable after it is added.
                Guard.State(modelDefinition.IsImmutable, "model definition is immutable.");

                IRestServiceProcessDefinition originalDefinition = FindById(modelDefinition.Id);

                bool isNewDefinition = true;

                // The change is logged before the original is updated, while the old state can
                // still be compared.
                LogChange(originalDefinition, modelDefinition, operatingContext);

                if (originalDefinition == null)
                {
                    originalDefinition = modelDefinition;
                }
                else
                {
                    isNewDefinition = false;
                    originalDefinition.UpdateFrom(modelDefinition, operatingContext);
                }

                // The definition is written to storage before the in-memory collection changes, so
                // a failed write leaves the collection as it was.
                Persist(originalDefinition);

                if (isNewDefinition)
                {
                    ModelDefinitions.Add(originalDefinition.Id, originalDefinition, operatingContext);

                    if (!originalDefinition.IsImmutable)
                    {
                        originalDefinition.IsImmutable = true;
                    }

                    RestServiceProcessAddedEvent.PublishEvent(new RestServiceProcessAddedEventData(originalDefinition));
                }
                else
                {
                    // Remove and re-add replaces the entry under the same ID, since Add is
                    // expected to reject a duplicate key.
                    ModelDefinitions.Remove(originalDefinition.Id);
                    ModelDefinitions.Add(originalDefinition.Id, originalDefinition, operatingContext);

                    RestServiceProcessUpdatedEvent.PublishEvent(new RestServiceProcessUpdatedEventData(originalDefinition));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving model [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// Delete the model.
        /// </summary>
        /// <param name="modelDefinition">The Model Definition containing the model to save.</param>
        /// <param name="operatingContext">The explicit operating context.</param>
        public override void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                base.Delete(modelDefinition, operatingContext);

                // The deleted event fires only after the base delete succeeds; a definition of
                // another type gives null event data.
                RestServiceProcessDeletedEvent.PublishEvent(new RestServiceProcessDeletedEventData(modelDefinition as IRestServiceProcessDefinition));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting process [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// Remove all the model definitions.
        /// Note: This is only required for ALDENOR.  Since everything defined into the PRD, the service builder will need to call the model service.
        /// The service process model service still incorporates the lock file to ensure thread safety.
        /// </summary>
        public override void RemoveAllDefinitions()
        {
            try
            {
                // Missing placeholders are removed first while the lookup still holds them, then
                // everything else is cleared.
                RemoveAllMissingReferenceDefinitions();
                base.RemoveAllDefinitions();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all model definitions");
                throw;
            }
        }

        /// <summary>
        /// Create a new missing Rest Service definition.
        /// </summary>
        /// <param name="missingModelId">The ID of the missing Rest Service.</param>
        /// <param name="libraryDco">The Library.</param>
        public IRestServiceProcessDefinition CreateMissingRestServiceProcess(Identifier missingModelId, LibraryDco libraryDco)
        {
            try
            {
                // GetOrAdd returns one placeholder per ID, but under concurrent calls the factory
                // can run more than once, which uses up an extra sequence number and Add call.
                return missingRestServiceProcessLookup.GetOrAdd(missingModelId, (Identifier currentModelId) =>
                    {
                        var serviceReference = new MissingRestServiceProcessDefinition(currentModelId, libraryDco, GetNextMissingRestServiceProcessId());

                        // The placeholder is registered under the project's current context, not a
                        // caller-supplied one.
                        ModelDefinitions.Add(currentModelId, serviceReference, ProjectDefinition.Current.Context);

                        return serviceReference;

                    }
                 );
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating missing restService process for ID [{0}]", missingModelId);
                throw;
            }
        }

        /// <summary>
        /// Determine if the restService is a Renravel RestService.
        /// </summary>
        /// <param name="restMethod">Processed REST method.</param>
        /// <param name="serviceInformation">Service Information from the applications PRD.</param>
        public bool IsRenravelWebServiceDetected(RestMethod restMethod, RestServiceInformation serviceInformation)
        {
            try
            {
                if (restMethod != null)
                {
                    // The && binds tighter than ||, so this is (IsEvent query input and a process
                    // result with Validations) OR the project does not support external services.
                    // When external services are unsupported, every non-null method is treated as
                    // a Renravel web service.
                    return this.IsRenravelWebServiceDetected(restMethod) && HasProcessResult(restMethod, serviceInformation) || !ProjectDefinition.Current.SupportsExternalServices;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether Renravel Web Service is detected");
                throw;
            }
        }

        /// <summary>
        /// Extracts the ordered dependency list of the rest entity data transfers.
        /// </summary>
        /// <param name="uniqueParameterTypes">The rest entity references used by the parameters.</param>
        /// <param name="dataTransferGenerationResult">The rest entity data transfer generation result.</param>
        /// <returns>The data transfer definitions in dependency order.</returns>
        public IList<IDataTransferDefinition> ExtractGeneratedDataTransferDefinitionsInDependencyOrder(HashSet<IIdentifierProvider> uniqueParameterTypes, RestServiceDataTransferGenerationResult dataTransferGenerationResult)
        {
            try
            {
                IList<IDataTransferDefinition> result = null;

                // Empty input or no generation result returns null, not an empty list.
                if (uniqueParameterTypes.IsNotEmpty() && dataTransferGenerationResult != null)
                {
                    HashSet<RestEntity> usedRestEntities = ExtractUsedRestEntities(uniqueParameterTypes, dataTransferGenerationResult);
                    IList<RestEntity> usedRestEntitiesInDependencyOrder = OrderUsedRestEntitiesByDependencyOrder(usedRestEntities, dataTransferGenerationResult);

                    result = GenerateDataTransferDefinitionFromOrderedDependenciesList(usedRestEntitiesInDependencyOrder, dataTransferGenerationResult);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "extracting ordered data transfer definitions");
                throw;
            }
        }

        /// <summary>
        /// Save the modelDefinition to storage.
        /// </summary>
        /// <param name="modelDefinition">The model definition to be saved to Xml.</param>
        public override void Persist(IRestServiceProcessDefinition modelDefinition)
        {
            try
            {
                var modelDefinitionAsXml = restServiceProcessDefinitionXmlSerializer.Serialize(modelDefinition);

                Persist(modelDefinitionAsXml, modelDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "persisting restService reference definition [{0}]", modelDefinition);
                throw;
            }
        }

        #endregion

        #region Privates

        /// <summary>
        /// Searches for rest entities that contain contract names that were not successfully created during the generation process.
        /// </summary>
        /// <param name="rootRestEntities">All the rest entities that are referenced through the parameters.</param>
        /// <param name="catalogedDataMembers">The result object that contains all created data transfers and those that failed to generation.</param>
        /// <returns>All the rest entities that are referenced through the parameters after removing the contract names that were not successfully created.</returns>
        private HashSet<RestEntity> ExtractUsedRestEntities(HashSet<IIdentifierProvider> rootRestEntities, RestServiceDataTransferGenerationResult catalogedDataMembers)
        {
            // Only generated data transfers that are themselves parameter types are kept; failed
            // ones are not in the map and are dropped.
            HashSet<IDataTransferDefinition> usedDataTransfers = catalogedDataMembers.GeneratedDataTransferMap.Keys.Where(rootRestEntities.Contains).ToHashSet();
            var result = new HashSet<RestEntity>();

            foreach (IDataTransferDefinition dataTransfer in usedDataTransfers)
            {
                if (catalogedDataMembers.GeneratedDataTransferMap.TryGetValue(dataTransfer, out RestEntity entity))
                {
                    result.Add(entity);
                }
            }

            return result;
        }

        /// <summary>
        /// Get the list of rest entities in the dependency order.
        /// </summary>
        /// <param name="usedRestEntities">The rest entities that are relevant to the rest method passed in.</param>
        /// <param name="catalogedDataMembers">Used to get the list of dependencies for the rest entities.</param>
        /// <returns>The rest entities in the dependency order.</returns>
        private IList<RestEntity> OrderUsedRestEntitiesByDependencyOrder(IEnumerable<RestEntity> usedRestEntities, RestServiceDataTransferGenerationResult catalogedDataMembers)
        {
            try
            {
                var processedRestEntities = new OrderedHashSet<RestEntity>();
                // The queue starts with each used entity's transitive dependencies ahead of the
                // entity itself, so dependencies reached only through other entities are ordered
                // too.
                Queue<RestEntity> restEntitiesToProcess = RetrieveRestEntityDependencies(usedRestEntities, catalogedDataMembers);

                // Entities are re-queued until all their dependencies have been placed, so the
                // output lists every dependency before its dependents. A dependency that itself
                // depends on the entity, such as one in a cycle (a base class or property type
                // that refers back), does not hold the entity back.
                while (restEntitiesToProcess.Count > 0)
                {
                    bool stillProcessing = true;
                    RestEntity currentEntity = restEntitiesToProcess.Dequeue();

                    if (catalogedDataMembers.DependencyMap.TryGetValue(currentEntity, out HashSet<RestEntity> dependencies) && dependencies.IsNotEmpty())
                    {
                        if (dependencies.Any(dependency => !processedRestEntities.Contains(dependency) && !(catalogedDataMembers.DependencyMap.TryGetValue(dependency, out HashSet<RestEntity> dependencyDependencies) && dependencyDependencies.Contains(currentEntity))))
                        {
                            stillProcessing = false;
                        }
                    }

                    if (stillProcessing)
                    {
                        processedRestEntities.Add(currentEntity);
                    }
                    else
                    {
                        restEntitiesToProcess.Enqueue(currentEntity);
                    }
                }

                return processedRestEntities.ToList();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving REST entity dependencies in dependency order");
                throw;
            }
        }

        /// <summary>
        /// Retrieve the entity dependencies and add it to the initial list.
        /// </summary>
        /// <param name="usedRestEntities">The initial rest entity list.</param>
        /// <param name="catalogedDataMembers">The cached rest entity and dependencies.</param>
        /// <returns>The rest entities and the associated dependencies.</returns>
        private Queue<RestEntity> RetrieveRestEntityDependencies(IEnumerable<RestEntity> usedRestEntities, RestServiceDataTransferGenerationResult catalogedDataMembers)
        {
            var entityList = new OrderedHashSet<RestEntity>();

            foreach (RestEntity entity in usedRestEntities)
            {
                if (catalogedDataMembers.DependencyMap.TryGetValue(entity, out HashSet<RestEntity> dependencies))
                {
                    foreach (RestEntity dependency in dependencies)
                    {
                        entityList.Add(dependency);
                    }
                }

                entityList.Add(entity);
            }

            return new Queue<RestEntity>(entityList);
        }

        /// <summary>
        /// Generate the data transfers in the order list of rest entities and eliminate previously generated rest entities.
        /// </summary>
        /// <param name="usedRestEntitiesInDependencyOrder">The rest entities in the order they should be generated so the dependencies are generated first.</param>
        /// <param name="dataTransferGenerationResult">Used to get the previously generated data transfer definitions based on the rest entities.</param>
        /// <returns>The data transfer generated based on the order of the list.</returns>
        private IList<IDataTransferDefinition> GenerateDataTransferDefinitionFromOrderedDependenciesList(IList<RestEntity> usedRestEntitiesInDependencyOrder, RestServiceDataTransferGenerationResult dataTransferGenerationResult)
        {
            var dataTransfers = new List<IDataTransferDefinition>();

            if (usedRestEntitiesInDependencyOrder.IsNotEmpty())
            {
                // The map is inverted to look up by entity; ToDictionary throws if two data
                // transfers were mapped to the same entity.
                Dictionary<RestEntity, IDataTransferDefinition> restEntityMap = dataTransferGenerationResult.GeneratedDataTransferMap
                    .ToDictionary(generatedDataTransferPair => generatedDataTransferPair.Value, generatedDataTransferPair => generatedDataTransferPair.Key);

                foreach (RestEntity entity in usedRestEntitiesInDependencyOrder)
                {
                    if (restEntityMap.TryGetValue(entity, out IDataTransferDefinition dataTransfer))
                    {
                        // Properties are refreshed in dependency order, so base and referenced
                        // data transfers are refreshed before the ones that use them.
                        dataTransfer.RefreshProperties();
                        dataTransfers.Add(dataTransfer);
                    }
                }
            }

            return dataTransfers;
        }

        /// <summary>
        /// Loop through the rest entities and recursively search through their parameters and inheritance to find their associated rest entities and store that relationship.
        /// </summary>
        /// <param name="dependencies">The location that all the rest entity dependencies are cached.</param>
        private void CalculateAllRestEntityDependencies(Dictionary<RestEntity, HashSet<RestEntity>> dependencies)
        {
            bool restEntityListChanged;

            // Repeats until a full pass adds nothing, turning each entity's direct dependencies
            // into its full transitive closure. Example: A depends on B and B on C; after the
            // first pass A holds {B, C}, and a second pass confirms no change.
            do
            {
                restEntityListChanged = false;

                foreach (KeyValuePair<RestEntity, HashSet<RestEntity>> keyValue in dependencies)
                {
                    HashSet<RestEntity> restEntities = keyValue.Value;

                    // The set is copied because UnionWith changes it while it is being walked.
                    foreach (RestEntity currentRestEntity in restEntities.ToList())
                    {
                        int previousRestEntityCount = restEntities.Count;

                        // Every entity found as a dependency was also added as a key by
                        // AssignDependency, so this indexer lookup does not miss. Each set only
                        // grows, which bounds the number of passes.
                        restEntities.UnionWith(dependencies[currentRestEntity]);

                        int afterRestEntityCount = restEntities.Count;

                        if (previousRestEntityCount != afterRestEntityCount)
                        {
                            restEntityListChanged = true;
                        }
                    }
                }

            } while (restEntityListChanged);
        }

        /// <summary>
        /// Generate all data transfers based on the passed in rest entity map that contains all the entities based on the rest method.
        /// </summary>
        /// <param name="context">Used to get the rest entity map and store the generated data transfers.</param>
        private RestServiceDataTransferGenerationResult GenerateDataTransferDefinitions(RestDataTransferGenerationContext context)
        {
            // Two passes are needed: every data transfer shell has to exist first so that base
            // classes and property types that refer to one another can be found by name while
            // properties are populated.
            if (context.DependencyMap.IsNotEmpty())
            {
                foreach (var currentRestEntity in context.DependencyMap.Keys)
                {
                    InitializeDataTransferDefinition(currentRestEntity, context);
                }

                // Only shells created in this run are populated; entities that matched existing
                // data transfers never get into GeneratedDataTransferMap.
                foreach (var dataTransferPair in context.InitializedDataTransferMap)
                {
                    PopulateDataTransferDefinition(dataTransferPair.Key, dataTransferPair.Value, context);
                }
            }

            return new RestServiceDataTransferGenerationResult(context.DependencyMap, context.GeneratedDataTransferMap, context.Errors, context.Warnings);
        }

        /// <summary>
        /// Creates a new data transfer reference and stores it together with the corresponding rest entity object. The reference is only stored and not returned.
        /// There is no processing on the content of the data transfer, only the shell.
        /// </summary>
        /// <param name="restEntity">The rest entity to represent with a data transfer reference.</param>
        /// <param name="context">The context that keeps track of the recursion and determine the validity of the entity and the contingent data transfer.</param>
        private void InitializeDataTransferDefinition(RestEntity restEntity, RestDataTransferGenerationContext context)
        {
            // A name already known from existing, initialized or generated data transfers is not
            // created again, so an existing data transfer with the same contract name takes the
            // place of the rest entity.
            IDataTransferDefinition existingDataTransfer = FindDataTransferDefinition(restEntity.Name, context);

            if (existingDataTransfer == null)
            {
                DataTransferDefinition newDataTransferDefinition = CreateDataTransferDefinition(restEntity, context);

                context.InitializedDataTransferMap.Add(newDataTransferDefinition, restEntity);
            }
        }

        /// <summary>
        /// Discovers the properties associated to the passed in rest entity and populates the data transfer with the information.
        /// </summary>
        /// <param name="dataTransferDefinition">The data transfer definition that will be encased with the property information.</param>
        /// <param name="restEntity">The data source for the properties.</param>
        /// <param name="context">Contains all the rest entities of used by the rest method.</param>
        private void PopulateDataTransferDefinition(DataTransferDefinition dataTransferDefinition, RestEntity restEntity, RestDataTransferGenerationContext context)
        {
            bool result;
            string errorMessage;
            IList<string> warnings;

            dataTransferDefinition = TryPopulateDataTransferDefinition(dataTransferDefinition, restEntity, context, out result, out errorMessage, out warnings);

            if (result)
            {
                // Only a fully populated data transfer is recorded as generated; a failure adds
                // one error message and leaves the shell out of the result.
                context.GeneratedDataTransferMap.Add(dataTransferDefinition, restEntity);

                if (warnings.IsNotEmpty())
                {
                    context.Warnings.AddRange(warnings);
                }
            }
            else
            {
                context.Errors.Add(errorMessage);
            }
        }

        /// <summary>
        /// Initializes the data transfer with the identifying information and attempts to populate the data transfer with the associated rest entity's property information.
        /// </summary>
        /// <param name="dataTransferDefinition">The data transfer definition that will be encased with the property information.</param>
        /// <param name="restEntity">The data source for the properties.</param>
        /// <param name="context">Contains all the rest entities of used by the rest method.</param>
        /// <param name="succeeded">Flag indicating whether the data transfer was populated without a non recoverable error.</param>
        /// <param name="errorMessage">A description of the error encountered. Will be set when succeeded is false.</param>
        /// <param name="warnings">A list of warnings the contract encountered while processing.</param>
        /// <returns>The initialized data transfer.</returns>
        private DataTransferDefinition TryPopulateDataTransferDefinition(DataTransferDefinition dataTransferDefinition, RestEntity restEntity, RestDataTransferGenerationContext context, out bool succeeded, out string errorMessage, out IList<string> warnings)
        {
            succeeded = IdentifyDataTransferBase(dataTransferDefinition, restEntity, context, out errorMessage);
            warnings = null;

            if (succeeded)
            {
                succeeded = TryPopulateProperties(dataTransferDefinition, restEntity, context, out errorMessage, out warnings);
            }

            return dataTransferDefinition;
        }

        /// <summary>
        /// Create a new data transfer definition based on a rest entity.
        /// </summary>
        /// <param name="restEntity">The rest entity the data transfer definition will represent.</param>
        /// <param name="context">Used to get the identifying information for the rest service/method.</param>
        private DataTransferDefinition CreateDataTransferDefinition(RestEntity restEntity, RestDataTransferGenerationContext context)
        {
            var libraryDco = context.ServiceReference.LibraryDefinition.LibraryDco;
            var guidIdentifier = GuidIdentifier.NewGuid;
            var entityDefinition = new Entity.DataTransferEntityDefinition(null, guidIdentifier, libraryDco);
            var result = new DataTransferDefinition(restEntity.Name, guidIdentifier, context.ServiceReference, entityDefinition, libraryDco);

            // The contract name is the REST entity name, which is the key every name lookup in
            // this class uses.
            result.ContractName = restEntity.Name;
            result.Tags.Add(new Tag(context.ServiceReference.Category.TagName, TagType.Category));

            return result;
        }

        /// <summary>
        /// Searches for base class of the rest entity and sets the properties to inherit.
        /// </summary>
        /// <param name="dataTransferDefinition">The data transfer definition with no properties.</param>
        /// <param name="restEntity">The rest entity that contains base class information.</param>
        /// <param name="context">Used to get list of rest entities used by the rest method.</param>
        /// <returns>True only if the base class data transfer was identified successfully.</returns>
        private bool IdentifyDataTransferBase(IDataTransferDefinition dataTransferDefinition, RestEntity restEntity, RestDataTransferGenerationContext context, out string errorMessage)
        {
            bool result = true;
            errorMessage = null;

            if (restEntity.BaseClass.IsNotEmpty())
            {
                var baseDefinition = FindDataTransferDefinition(restEntity.BaseClass, context);

                if (baseDefinition == null)
                {
                    result = false;
                    errorMessage = string.Format("No match found for Base Name: {0} for {1}", restEntity.BaseClass, dataTransferDefinition.ContractName);
                }
                else
                {
                    // The base data transfer has to be found by name first; Refresh pulls in the
                    // inherited properties before the entity's own properties are added.
                    dataTransferDefinition.BasedOn = baseDefinition;
                    dataTransferDefinition.Refresh();
                }
            }

            return result;
        }

        /// <summary>
        /// Populates a data transfer definition with the information from the rest entity.
        /// </summary>
        /// <param name="dataTransferDefinition">The data transfer property information will be persisted to.</param>
        /// <param name="restEntity">Contains the property information to persist to the data transfer definition.</param>
        /// <param name="context">Used to determine whether Renravel REST Service is being used and whether any reference rest entities have already been processed.</param>
        /// <param name="errorMessage">Contain the error message if there is an error.</param>
        /// <param name="warnings">Contains all the warnings encountered that need to be presented to the user.</param>
        /// <returns>True only if every property was populated successfully.</returns>
        private bool TryPopulateProperties(IDataTransferDefinition dataTransferDefinition, RestEntity restEntity, RestDataTransferGenerationContext context, out string errorMessage, out IList<string> warnings)
        {
            bool result = true;
            errorMessage = null;
            warnings = null;

            foreach (RestProperty restProperty in restEntity.RestProperties)
            {
                // The result is overwritten for each property, and the first failure stops the
                // loop, so an error names the first property whose type could not be resolved.
                result = TryPopulateProperty(restProperty, dataTransferDefinition, context, out string warningMessage);

                if (warningMessage.IsNotEmpty())
                {
                    // The warnings list is created lazily, so callers get null when there were no
                    // warnings.
                    if (warnings.IsNullOrEmpty())
                    {
                        warnings = new List<string>();
                    }

                    warnings.Add(warningMessage);
                }

                if (!result)
                {
                    errorMessage = string.Format("Error on REST Definition {0}. Property: {1}, Type: {2}", dataTransferDefinition.ContractName, restProperty.Name, restProperty.Type);
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Generates a type definition for the rest property based on either standard data transfer type, a predefined type (in the library) or an data transfer reference.
        /// </summary>
        /// <param name="restProperty">Property that represents the data that will be processed to the type definition.</param>
        /// <param name="dataTransferDefinition">The data transfer will add the prperty information to.</param>
        /// <param name="context">Used to determined whether the project supports Renravel REST Services and foreign key references.</param>
        /// <param name="warningMessage">Message to explain why the property was skipped.</param>
        /// <returns>True only if the property has been successfully added to the data transfer or skipped as unknown.</returns>
        private bool TryPopulateProperty(RestProperty restProperty, IDataTransferDefinition dataTransferDefinition, RestDataTransferGenerationContext context, out string warningMessage)
        {
            bool result = false;
            warningMessage = null;

            // Unknown types are skipped with a warning instead of failing the whole data transfer.
            if (IsUnknownProperty(restProperty, context.ServiceInformation, context.IsRenravelWebService))
            {
                result = true;

                warningMessage = string.Format("Warning. Skipped unknown property on REST Definition {0}. Property: {1}, Type: {2}", dataTransferDefinition.ContractName, restProperty.Name, restProperty.Type);
            }

            // A known property still fails when no type definition is found, for example a service
            // entity with no data transfer or an enumeration whose underlying type is not
            // standard.
            if (!result)
            {
                var typeDefinition = DetermineTypeDefinition(restProperty, context, out RestEnumeration restEnumeration);

                if (typeDefinition != null)
                {
                    result = true;

                    // The property is optional whenever the REST property is not marked required.
                    // An enumeration's underlying type name is stored in place of the enumeration
                    // name.
                    dataTransferDefinition.Properties.AddDataTransferProperty(restProperty.VariableName, restProperty.Name, restEnumeration != null ? restEnumeration.Type : restProperty.Type, typeDefinition, !restProperty.IsRequired);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether the property type is neither a standard type nor one of the service's rest entities or enumerations.
        /// </summary>
        /// <param name="restProperty">The property whose type will be checked.</param>
        /// <param name="serviceInformation">The rest entities and enumerations of the service.</param>
        /// <param name="isRenravelWebService">Indicates whether the service is using specific Renravel Web Services.</param>
        /// <returns>True only if the property type is unknown.</returns>
        private bool IsUnknownProperty(RestProperty restProperty, RestServiceInformation serviceInformation, bool isRenravelWebService)
        {
            bool isKnown = true;

            if (!IsRenravelWebServiceType(restProperty, isRenravelWebService))
            {
                if (serviceInformation.RestEntities.IsNotEmpty())
                {
                    isKnown = serviceInformation.RestEntities.Exists(restEntity => restEntity.Name == restProperty.Type);
                }

                if (!isKnown && serviceInformation.RestEnumerations.IsNotEmpty())
                {
                    isKnown = serviceInformation.RestEnumerations.Exists(restEnumeration => restEnumeration.Name == restProperty.Type);
                }
            }

            return !isKnown;
        }

        /// <summary>
        /// Determines the type definition of a rest property from the standard types, the established data transfers or the service's enumerations.
        /// </summary>
        /// <param name="restProperty">The property whose type will be determined.</param>
        /// <param name="context">Contains the service information, the established data transfers and the operating context.</param>
        /// <param name="restEnumeration">The matching rest enumeration, if the type was resolved through one.</param>
        /// <returns>A type definition if a match is found.  Null otherwise.</returns>
        private ITypeDefinition DetermineTypeDefinition(RestProperty restProperty, RestDataTransferGenerationContext context, out RestEnumeration restEnumeration)
        {
            ITypeDefinition result = null;
            restEnumeration = null;

            if (IsRenravelWebServiceType(restProperty, context.IsRenravelWebService))
            {
                result = DetermineTypeDefinition(restProperty, context.IsRenravelWebService, context.OperatingContext);
            }
            else
            {
                IDataTransferDefinition dataTransfer = FindDataTransferDefinition(restProperty.Type, context);

                if (dataTransfer != null)
                {
                    // The data transfer is referenced by ID lazily, so it can still be incomplete
                    // or not yet populated at this point.
                    result = new LazyComplexTypeDefinition(dataTransfer.Id);
                }
                else if (context.ServiceInformation.RestEnumerations.IsNotEmpty())
                {
                    restEnumeration = context.ServiceInformation.RestEnumerations.FirstOrDefault(enumeration => string.Equals(enumeration.Name, restProperty.Type));

                    if (restEnumeration != null && IsWebServiceType(restEnumeration.Type, context.IsRenravelWebService))
                    {
                        result = DetermineTypeDefinition(restEnumeration.Type, context.IsRenravelWebService, context.OperatingContext);
                    }
                }
            }

            // A list property wraps the element type in a keyed "List" compound identifier; this
            // happens after the element is resolved, so a list of an unresolved type stays null.
            if (result != null && restProperty.IsList)
            {
                result = new LazyComplexTypeDefinition(CompoundIdentifier.CreateKeyed("List", result.Id));
            }

            return result;
        }

        /// <summary>
        /// Searches established data transfers for a name match.
        /// </summary>
        /// <param name="dataTransferName">The name to search for.</param>
        /// <param name="context">Contains a list of the data transfer the generation process has established.</param>
        /// <returns>The data transfer if the name if found.</returns>
        private IDataTransferDefinition FindDataTransferDefinition(string dataTransferName, RestDataTransferGenerationContext context)
        {
            // Lookup order is existing data transfers, then shells from this run, then generated
            // ones; the first contract name match wins, and the match is case sensitive.
            IDataTransferDefinition result = context.ExistingDataTransfers.FirstOrDefault(dataTansfer => object.Equals(dataTansfer.ContractName, dataTransferName));

            if (result == null)
            {
                result = context.InitializedDataTransferMap.Keys.FirstOrDefault(dataTransfer => object.Equals(dataTransfer.ContractName, dataTransferName));
            }

            if (result == null)
            {
                result = context.GeneratedDataTransferMap.Keys.FirstOrDefault(dataTransfer => object.Equals(dataTransfer.ContractName, dataTransferName));
            }

            return result;
        }

        /// <summary>
        /// Determines the property DTO's and Enumerations and stores them to cross reference against for missing property types.
        /// </summary>
        /// <param name="context">Gathers all the rest entities in the service and stores them for population and lookup.</param>
        private void CalculateDependencyMap(RestDataTransferGenerationContext context)
        {
            IList<RestProperty> parameterTypes = CollectParameterTypes(context.Method, context.ServiceInformation);
            var dependencies = new Dictionary<RestEntity, HashSet<RestEntity>>();

            if (parameterTypes.IsNotEmpty())
            {
                foreach (var restProperty in parameterTypes)
                {
                    CalculateDependencies(restProperty, dependencies, context.ServiceInformation, context.IsRenravelWebService);
                }
            }

            CalculateAllRestEntityDependencies(dependencies);

            // The map is assigned only after the closure is computed, so generation always sees
            // transitive dependencies.
            context.DependencyMap = dependencies;
        }

        /// <summary>
        /// Searches rest entities for a rest entity name that matches the type from the property information.
        /// </summary>
        /// <param name="restProperty">Contains the rest entity name in the type.</param>
        /// <param name="dependencies">The lookup information for the parameter's dependencies.</param>
        /// <param name="serviceInformation">The detail information of services that will be searched.</param>
        /// <param name="isRenravelWebService">Indicates whether the service is using specific Renravel Web Services.</param>
        private void CalculateDependencies(RestProperty restProperty, IDictionary<RestEntity, HashSet<RestEntity>> dependencies, RestServiceInformation serviceInformation, bool isRenravelWebService)
        {
            // Standard types have no entity dependency; for a Renravel service currency counts as
            // standard too.
            if (!IsRenravelWebServiceType(restProperty, isRenravelWebService))
            {
                if (serviceInformation.RestEntities.IsNotEmpty())
                {
                    var entity = serviceInformation.RestEntities.FirstOrDefault(restEntity => restEntity.Name == restProperty.Type);

                    if (entity != null)
                    {
                        AssignDependency(entity, dependencies, serviceInformation, isRenravelWebService);
                    }
                }
            }
        }

        /// <summary>
        /// Initialize a new set of dependencies for the passed in rest entity.
        /// Further determine the dependencies base entities if there is any.
        /// Further determines the properties dependencies if there is any.
        /// </summary>
        /// <param name="restEntity">Used as reference point to get dependencies.</param>
        /// <param name="dependencies">The dependencies cache to perform look up initialization.</param>
        /// <param name="serviceInformation">The location to get the base class rest entity based off the passed in rest entity.</param>
        /// <param name="isRenravelWebService">Indicates whether the service is using specific Renravel Web Services.</param>
        private void AssignDependency(RestEntity restEntity, IDictionary<RestEntity, HashSet<RestEntity>> dependencies, RestServiceInformation serviceInformation, bool isRenravelWebService)
        {
            // An entity already present as a key is skipped, which stops the recursion on
            // self-references and cycles and keeps each entity's direct set built only once.
            if (!dependencies.TryGetValue(restEntity, out HashSet<RestEntity> dependencyRestEntities))
            {
                dependencyRestEntities = new HashSet<RestEntity>();

                dependencies.Add(restEntity, dependencyRestEntities);

                // A base class not found among the service entities is left out here;
                // IdentifyDataTransferBase later reports it as an error.
                if (restEntity.BaseClass.IsNotEmpty())
                {
                    var baseClass = serviceInformation.RestEntities.FirstOrDefault(currentRestEntity => currentRestEntity.Name == restEntity.BaseClass);

                    if (baseClass != null)
                    {
                        dependencyRestEntities.Add(baseClass);

                        AssignDependency(baseClass, dependencies, serviceInformation, isRenravelWebService);
                    }
                }

                if (restEntity.RestProperties.IsNotEmpty())
                {
                    foreach (RestProperty restProperty in restEntity.RestProperties)
                    {
                        var entity = AssignDependency(restProperty, serviceInformation, isRenravelWebService);

                        if (entity != null)
                        {
                            dependencyRestEntities.Add(entity);

                            AssignDependency(entity, dependencies, serviceInformation, isRenravelWebService);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the rest entity that represents the type of a property that is not a standard type.
        /// </summary>
        /// <param name="restProperty">The rest property to check.</param>
        /// <param name="serviceInformation">Metadata to search.</param>
        /// <param name="isRenravelWebService">True only if the Renravel Web Service is being used.</param>
        /// <returns>The matching rest entity if it exists</returns>
        private RestEntity AssignDependency(RestProperty restProperty, RestServiceInformation serviceInformation, bool isRenravelWebService)
        {
            if (!IsRenravelWebServiceType(restProperty, isRenravelWebService))
            {
                if (serviceInformation.RestEntities.IsNotEmpty())
                {
                    // Only entities are dependencies; enumeration types return null here.
                    return serviceInformation.RestEntities.FirstOrDefault(entity => entity.Name == restProperty.Type);
                }
            }

            return null;
        }

        /// <summary>
        /// Wrapper for detecting whether the name is a RestService Type.
        /// </summary>
        /// <param name="restProperty">The property information for the parameter name/type.</param>
        /// <param name="isRenravelWebService">Indicates whether the service is using specific Renravel Web Services.</param>
        /// <returns>True only if there is a match.</returns>
        private bool IsRenravelWebServiceType(RestProperty restProperty, bool isRenravelWebService)
        {
            return IsWebServiceType(restProperty.Type, isRenravelWebService);
        }

        /// <summary>
        /// Wrapper for detecting whether the name is a RestService Type.
        /// </summary>
        /// <param name="typeName">The string to check.</param>
        /// <param name="isRenravelWebService">Indicates whether the service is using specific Renravel Web Services.</param>
        /// <returns>True only if there is a match.</returns>
        private bool IsWebServiceType(string typeName, bool isRenravelWebService)
        {
            bool result = false;

            if (typeName.IsNotEmpty())
            {
                string typeNameLower = typeName.ToLower();

                // The lookup uses lower case, so "Int" and "INT" match as well. Currency types
                // count as standard only for Renravel web services.
                result = standardStandardDataTransferTypes.ContainsKey(typeNameLower);

                if (!result && isRenravelWebService)
                {
                    result = standardCustomDataTransferTypes.ContainsKey(typeNameLower);
                }
            }

            return result;
        }

        /// <summary>
        /// Search for a model that will represent the property parameter.
        /// </summary>
        /// <param name="restProperty">The name that will be used to search for a definition.</param>
        /// <param name="isRenravelWebService">Indicates whether the service is using specific Renravel Web Services.</param>
        /// <param name="operatingContext">Used to lookup a defined type in the current project.</param>
        /// <returns>A type definition if a match is found.  Null otherwise.</returns>
        private ITypeDefinition DetermineTypeDefinition(RestProperty restProperty, bool isRenravelWebService, IOperatingContext operatingContext)
        {
            return DetermineTypeDefinition(restProperty.Type, isRenravelWebService, operatingContext);
        }

        /// <summary>
        /// Search for a model that will represent the name parameter.
        /// </summary>
        /// <param name="typeName">The name that will be used to search for a definition.</param>
        /// <param name="isRenravelWebService">Indicates whether the service is using specific Renravel Web Services.</param>
        /// <param name="operatingContext">Used to lookup a defined type in the current project.</param>
        /// <returns>A type definition if a match is found.  Null otherwise.</returns>
        private ITypeDefinition DetermineTypeDefinition(string typeName, bool isRenravelWebService, IOperatingContext operatingContext)
        {
            ITypeDefinition result = null;

            if (typeName.IsNotEmpty())
            {
                string typeNameLower = typeName.ToLower();
                string renravelName = null;

                // Example: "DateTime" becomes "datetime" and then "Date"; "currency" becomes
                // "Currency" only when isRenravelWebService is true, otherwise the result stays
                // null.
                if (!standardStandardDataTransferTypes.TryGetValue(typeNameLower, out renravelName))
                {
                    if (isRenravelWebService)
                    {
                        standardCustomDataTransferTypes.TryGetValue(typeNameLower, out renravelName);
                    }
                }

                if (renravelName.IsNotEmpty())
                {
                    // A null is still returned if the project has no type with this name.
                    result =  TypeDefinitionService.Current.FindByName(renravelName, operatingContext);
                }
            }

            return result;
        }

        /// <summary>
        /// Collects the input and output parameters of the rest method.
        /// </summary>
        /// <param name="restMethod">The rest method to collect the parameters from.</param>
        /// <param name="serviceInformation">The rest service information associated to the rest method and is used to check whether the service is a renravel web service or not.</param>
        /// <returns>A list of input and output parameters of the rest method.</returns>
        private IList<RestProperty> CollectParameterTypes(RestMethod restMethod, RestServiceInformation serviceInformation)
        {
            var parameterProperties = new List<RestProperty>();

            IList<RestProperty> typedProperty = DetermineInputs(restMethod, RestProcessParameterType.Content, serviceInformation);

            if (typedProperty.IsNotEmpty())
            {
                parameterProperties.AddRange(typedProperty);
            }

            typedProperty = DetermineInputs(restMethod, RestProcessParameterType.Form, serviceInformation);

            if (typedProperty.IsNotEmpty())
            {
                parameterProperties.AddRange(typedProperty);
            }

            typedProperty = DetermineInputs(restMethod, RestProcessParameterType.Header, serviceInformation);

            if (typedProperty.IsNotEmpty())
            {
                parameterProperties.AddRange(typedProperty);
            }

            typedProperty = DetermineInputs(restMethod, RestProcessParameterType.Path, serviceInformation);

            if (typedProperty.IsNotEmpty())
            {
                parameterProperties.AddRange(typedProperty);
            }

            typedProperty = DetermineInputs(restMethod, RestProcessParameterType.Query, serviceInformation);

            if (typedProperty.IsNotEmpty())
            {
                parameterProperties.AddRange(typedProperty);
            }

            typedProperty = DetermineOutputs(restMethod, serviceInformation);

            if (typedProperty.IsNotEmpty())
            {
                parameterProperties.AddRange(typedProperty);
            }

            return parameterProperties;
        }

        /// <summary>
        /// Determines if the name should be excluded
        /// </summary>
        /// <param name="prooperty">The property whose name will be evaluated.</param>
        /// <returns>True epression if the name has an uninteresting pattern.</returns>
        private bool HasUninterestingName(RestProperty prooperty)
        {
            return prooperty.Name == "Validations" || prooperty.Name == "DeletedEntities";
        }

        /// <summary>
        /// Convenience method to increase missing rest service id.
        /// </summary>
        private int GetNextMissingRestServiceProcessId()
        {
            int result;
            lock (idLock)
            {
                // The lock makes the post-increment atomic; numbering starts at 0 after each
                // reset.
                result = nextMissingRestServiceProcessId++;
            }
            return result;
        }

        /// <summary>
        /// Remove all the missing reference definitions.
        /// </summary>
        private void RemoveAllMissingReferenceDefinitions()
        {
            // Each placeholder is removed from the model definitions before the lookup is cleared,
            // so none stays registered without an entry.
            foreach (IRestServiceProcessDefinition modelDefinition in missingRestServiceProcessLookup.Values)
            {
                RemoveDefinition(modelDefinition);
            }

            // The counter is reset before the lookup is cleared; a placeholder made between the
            // two steps could be dropped from the lookup while it stays registered.
            ResetMissingRestServiceProcessId();

            missingRestServiceProcessLookup.Clear();
        }

        /// <summary>
        /// Resets the next missing rest service id so the missing rest service ids are not growing.
        /// </summary>
        private void ResetMissingRestServiceProcessId()
        {
            lock (idLock)
            {
                nextMissingRestServiceProcessId = 0;
            }
        }

        /// <summary>
        /// Determines whether the rest method is using Renravel REST Services.
        /// </summary>
        /// <param name="restMethod">The rest method to examine for any renravel keywords.</param>
        /// <returns>True only if the rest methods uses Renravel REST Services.</returns>
        private bool IsRenravelWebServiceDetected(RestMethod restMethod)
        {
            // A method counts as a Renravel web service call only when one of its query inputs is
            // named "IsEvent", compared without regard to case; the same name is filtered out of
            // query inputs in DetermineInputs so it never becomes a process parameter.
            return restMethod.QueryInputs.IsNotEmpty() && restMethod.QueryInputs.Any(property => property.Name.Equals("IsEvent", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Determines whether the rest method has a result/output parameter.
        /// </summary>
        /// <param name="restMethod">The rest method to determine if there is a result/input parameter.</param>
        /// <param name="serviceInformation">The rest service information associated to the rest method.</param>
        /// <returns>True only if the rest method has a result/output parameter.</returns>
        private bool HasProcessResult(RestMethod restMethod, RestServiceInformation serviceInformation)
        {
            return restMethod.Outputs.IsNotEmpty() && DetermineProcessResultPropertyOrNull(restMethod, serviceInformation) != null;
        }

        /// <summary>
        /// Determine the validations property of the rest entity that represents the results of a process.
        /// </summary>
        /// <param name="restMethod">The rest method to search.</param>
        /// <param name="serviceInformation">The rest service information associated to the rest method.</param>
        /// <returns>The validations property if found.</returns>
        private RestProperty DetermineProcessResultPropertyOrNull(RestMethod restMethod, RestServiceInformation serviceInformation)
        {
            RestProperty result = null;
            var restOutput = GetProcessResultOrNull(restMethod);

            if (restOutput != null)
            {
                var entity = serviceInformation.RestEntities.FirstOrDefault(restEntity => restEntity.Name == restOutput.Type);

                if (entity != null)
                {
                    // A process result counts only when its entity has a property named exactly
                    // "Validations".
                    result = entity.RestProperties.FirstOrDefault(property => property.Name == "Validations");
                }
            }

            return result;
        }

        /// <summary>
        /// Detects and returns the rest output that represents the result.
        /// </summary>
        /// <param name="restMethod">The rest method to search.</param>
        /// <returns>The rest property if found.</returns>
        private RestProperty GetProcessResultOrNull(RestMethod restMethod)
        {
            // The result output is the one named "Result" (any case) whose type name contains
            // "Outputs" (case sensitive).
            return restMethod.Outputs.FirstOrDefault(parameter => parameter.Name.Equals("Result", StringComparison.OrdinalIgnoreCase) && parameter.Type.Contains("Outputs"));
        }

        /// <summary>
        /// Used to clear the missing rest service id cache.
        /// </summary>
        /// <param name="data">The event data.</param>
        private void OnProjectLoadBegin(ProjectLoadBeginEventData data)
        {
            // Placeholders from the previous project are discarded before a new project loads, so
            // IDs restart at 0.
            RemoveAllMissingReferenceDefinitions();
        }

        #endregion
    }
}

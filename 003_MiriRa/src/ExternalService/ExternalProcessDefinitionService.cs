/*
 * Loads, saves, deletes and persists external process definitions through an XML serializer, keeps
 * the inherited ModelDefinitions registry current, and publishes added, updated and deleted
 * events. For process IDs that are referenced but absent, it creates placeholder definitions and
 * numbers them with a lock-guarded counter; these placeholders are dropped and the counter reset
 * when all definitions are removed or a project load begins. For an external method,
 * GenerateDataTransferDefinitions matches the non-built-in input and output types against the
 * reference's external entities and builds a map from each entity to everything it transitively
 * depends on. It then creates data transfer definitions in two passes: bare skeletons for every
 * mapped entity, then base types and properties. A type counts as built-in when its lowercased
 * name is a key of mTypeMapping, and failures for one entity are collected as errors in the
 * generation context rather than stopping the other entities.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Common.Utility.ExternalBehavior.ExternalReference;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.ExternalService.ExternalReference;
using MiriRa.Project;
using MiriRa.Taxonomy;
using MiriRa.TypeDefinition;

namespace MiriRa.ExternalService
{
    [Singleton]
    public class ExternalProcessDefinitionService : ModelDefinitionServiceBase<IExternalProcessDefinition>, IExternalProcessDefinitionService
    {

        #region Singleton

        /// <summary>
        /// Resolves the one registered instance through the service factory on each access, so
        /// every caller shares the state held in this instance's fields.
        /// </summary>
        public static IExternalProcessDefinitionService Current
        {
            get { return ServiceFactory.Current.GetSingleton<IExternalProcessDefinitionService>(); }
        }

        #endregion

        #region Overrides of ModelDefinitionServiceBase

        /// <summary>
        /// Tells the base class which kind of model this service manages.
        /// </summary>
        public override ModelType ModelType
        {
            get { return ModelType.ExternalProcess; }
        }

        #endregion

        /// <summary>
        /// Converts definitions to and from the XML held in model definition records;
        /// LoadModelDefinitions reads through it and Persist writes through it.
        /// </summary>
        private readonly IExternalProcessDefinitionXmlSerializer mExternalProcessDefinitionXmlSerializer;
        /// <summary>
        /// Lock object that guards mExternalServiceBehaviorGenerationCounter in both
        /// GenerateBehaviorCounter and ResetBehaviorCounter.
        /// </summary>
        private readonly object mLockBehaviorGenerationCounter;
        /// <summary>
        /// Placeholder definitions made by CreateMissingExternalProcess, keyed by the missing ID.
        /// Each one is also registered in ModelDefinitions, and ClearMissingServices removes it
        /// from there.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, IExternalProcessDefinition> mMissingExternalProcessDefinitions;
        /// <summary>
        /// Next number handed to a new placeholder; it starts at 0 and returns to 0 whenever the
        /// placeholders are cleared.
        /// </summary>
        private int mExternalServiceBehaviorGenerationCounter;
        /// <summary>
        /// Keys are lowercase primitive type names as they appear in external metadata, and values
        /// are type definition names looked up through TypeDefinitionService. A property type
        /// counts as built-in only when its lowercased form is one of these keys.
        /// </summary>
        private readonly Dictionary<String, String> mTypeMapping;

        public ExternalProcessDefinitionService(IExternalProcessDefinitionXmlSerializer externalProcessDefinitionXmlSerializer)
        {
            mLockBehaviorGenerationCounter = new object();
            mExternalProcessDefinitionXmlSerializer = externalProcessDefinitionXmlSerializer;
            mMissingExternalProcessDefinitions = new ConcurrentDictionary<Identifier, IExternalProcessDefinition>();
            // Several source names share one target: "int" and "long" both become "Integer",
            // "decimal" and "double" both become "Decimal", and "date" and "datetime" both become
            // "Date". Input is lowercased before lookup, so "DateTime" also matches.
            mTypeMapping = new Dictionary<string, string> { {"int", "Integer" }, { "long", "Integer" }, { "string", "Text" }, {"decimal", "Decimal" }, { "double", "Decimal" }, { "date", "Date" }, { "datetime", "Date" }, { "bool", "YesNoQuestion" } };

            // This subscription ties placeholder cleanup to every project load for as long as the
            // singleton lives; see OnProjectLoadBeginEvent.
            CompositeEventBase<ProjectLoadBeginEvent, ProjectLoadBeginEventData>.SubscribeUsing(OnProjectLoadBeginEvent);
        }

        #region Overrides of ModelDefinitionServiceBase

        /// <summary>
        /// Deserializes each record together with its library and registers the result under its
        /// Id. A record that deserializes to null is skipped without a message. Any exception is
        /// logged and rethrown, and definitions added before the failing record stay registered.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void LoadModelDefinitions(IList<Renravel.Dal.Interface.DataCarrier.ModelDefinitionDco> modelDefinitionDcos,  IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinitionDco in modelDefinitionDcos)
                {
                    var modelDefinition = mExternalProcessDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
                    if (modelDefinition != null)
                    {
                        ModelDefinitions.Add(modelDefinition.Id, modelDefinition, operatingContext);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "loading external process definitions");
                throw;
            }
        }

        public override void Save(IExternalProcessDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                Guard.State(modelDefinition.IsImmutable, "model definition is immutable.");

                // The Id lookup picks the branch. With no match, the incoming object itself
                // becomes the registered instance. With a match, the existing instance is kept and
                // the incoming values are copied into it, so anything holding a reference to it
                // sees the change.
                var existingModelDefinition = FindById(modelDefinition.Id);

                var isNew = true;

                // Runs before UpdateFrom, so the existing definition still holds its old values
                // when it is compared with the incoming one; for a new definition the first
                // argument is null.
                LogChange(existingModelDefinition, modelDefinition, operatingContext);

                if (existingModelDefinition == null)
                {
                    existingModelDefinition = modelDefinition;
                }
                else
                {
                    isNew = false;
                    existingModelDefinition.UpdateFrom(modelDefinition, operatingContext);
                }

                // Persisting happens before any registry change or event. An exception here
                // therefore publishes nothing and leaves the registry entries as they were,
                // although for an update UpdateFrom has already changed the in-memory instance.
                Persist(existingModelDefinition);

                if (isNew)
                {
                    ModelDefinitions.Add(existingModelDefinition.Id, existingModelDefinition, operatingContext);

                    // A new definition is marked immutable only after it has been registered.
                    if (!existingModelDefinition.IsImmutable)
                    {
                        existingModelDefinition.IsImmutable = true;
                    }

                    CompositeEventBase<ExternalBehaviorAddedEvent, ExternalBehaviorAddedEventData>.PublishEvent(new ExternalBehaviorAddedEventData(existingModelDefinition));
                }
                else
                {
                    // Removing and re-adding the same instance under the same Id refreshes the
                    // entry with the current operating context, and Add always targets a free key.
                    ModelDefinitions.Remove(existingModelDefinition.Id);
                    ModelDefinitions.Add(existingModelDefinition.Id, existingModelDefinition, operatingContext);

                    CompositeEventBase<ExternalBehaviorUpdatedEvent, ExternalBehaviorUpdatedEventData>.PublishEvent(new ExternalBehaviorUpdatedEventData(existingModelDefinition));
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "saving model [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// Removal is left to the base class, and the deleted event is raised only after it
        /// returns, so a failed delete publishes nothing. The event carries null when the argument
        /// is not an IExternalProcessDefinition.
        /// </summary>
        public override void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                base.Delete(modelDefinition, operatingContext);

                CompositeEventBase<ExternalBehaviorDeletedEvent, ExternalBehaviorDeletedEventData>.PublishEvent(new ExternalBehaviorDeletedEventData(modelDefinition as IExternalProcessDefinition));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "deleting process [{0}]", modelDefinition);
                throw;
            }
        }

        public override void RemoveAllDefinitions()
        {
            try
            {
                // Placeholders are removed first, while they are still registered in
                // ModelDefinitions; the base call then clears whatever remains.
                ClearMissingServices();
                base.RemoveAllDefinitions();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all model definitions");
                throw;
            }
        }

        #endregion

        #region Implementation of IExternalProcessDefinitionService

        /// <summary>
        /// Gathers every entity definition used as the inner type of an input or output parameter,
        /// across all definitions visible in the context. The HashSet keeps each entity once, so an
        /// entity taken by one process and returned by another appears a single time. With no
        /// definitions the result is empty.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> FindParameterEntities(IOperatingContext operatingContext)
        {
            try
            {
                var parameterEntiyDefinitions = new HashSet<IEntityDefinition>();
                List<IExternalProcessDefinition> externalProcessDefinitions = RetrieveDefinitions(operatingContext).ToList();

                if (externalProcessDefinitions.IsNotEmpty())
                {
                    foreach (IExternalProcessDefinition externalProcessDefinition in externalProcessDefinitions)
                    {
                        if (externalProcessDefinition.InputParameters.IsNotEmpty())
                        {
                            // Only parameters whose inner type is an entity contribute, and the
                            // model definition of that inner type is cast to IEntityDefinition.
                            parameterEntiyDefinitions.AddRange(externalProcessDefinition.InputParameters.Where(inputParameter => inputParameter.DataType.InnerTypeDefinition.IsEntity()).Select(inputParameter => inputParameter.DataType.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
                        }

                        if (externalProcessDefinition.OutputParameters.IsNotEmpty())
                        {
                            parameterEntiyDefinitions.AddRange(externalProcessDefinition.OutputParameters.Where(outputParameter => outputParameter.DataType.InnerTypeDefinition.IsEntity()).Select(inputParameter => inputParameter.DataType.InnerTypeDefinition.ModelDefinition as IEntityDefinition));
                        }
                    }
                }

                return parameterEntiyDefinitions;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "removing all model definitions");
                throw;
            }
        }

        #endregion

        #region External Service

        /// <summary>
        /// Returns the first external entity whose Namespace and EntityName equal the definition's
        /// ExternalNamespace and ExternalClassName. It returns null when there is no reference
        /// detail, when either name is empty, or when no entity matches.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalEntity FindReferencedExternalEntity(ExternalReferenceDetailInformation referenceDetail, IExternalProcessDefinition externalProcessDefinition)
        {
            try
            {
                return referenceDetail != null
                                && externalProcessDefinition.ExternalNamespace.IsNotEmpty()
                                && externalProcessDefinition.ExternalClassName.IsNotEmpty()
                           ? referenceDetail.ExternalEntities.FirstOrDefault(externalEntity => externalEntity.Namespace == externalProcessDefinition.ExternalNamespace
                                                                                   && externalEntity.EntityName == externalProcessDefinition.ExternalClassName)
                           : default(ExternalEntity);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding referenced external entity for ExternalProcess [{0}]", externalProcessDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the entity through FindReferencedExternalEntity, then returns the first of its
        /// methods named ExternalMethodName. It returns null when the method name is empty, the
        /// entity is not found or no method matches, and among methods sharing a name the first in
        /// the list wins.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalMethod FindReferencedExternalMethod(ExternalReferenceDetailInformation referenceDetail, IExternalProcessDefinition externalProcessDefinition)
        {
            try
            {
                if(externalProcessDefinition.ExternalMethodName.IsNotEmpty())
                {
                    var referencedEntity = FindReferencedExternalEntity(referenceDetail, externalProcessDefinition);
                    if(referencedEntity != null)
                    {
                        return referencedEntity.ExternalMethods.FirstOrDefault(externalMethod => externalMethod.Name == externalProcessDefinition.ExternalMethodName);
                    }
                }
                return default(ExternalMethod);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding referenced method for ExternalProcess [{0}]", externalProcessDefinition);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ExternalReferenceDataTransferGenerationResult GenerateDataTransferDefinitions(ExternalMethod externalMethod, IExternalReferenceDefinition externalReference, ExternalReferenceDetailInformation externalReferenceInformation, IOperatingContext operatingContext)
        {
            try
            {
                // A single context object carries the inputs and collects the dependency map,
                // skeletons, generated definitions, errors and warnings as the helper methods run.
                var externalReferenceDataTransferGenerationContext = new ExternalReferenceDataTransferGenerationContext {Method = externalMethod, ExternalReferenceInformation = externalReferenceInformation, ExternalReference = externalReference, OperatingContext = operatingContext};

                // Must run first, because CreateDataTransfersInDependencyTree iterates the
                // DependencyMap that this call stores on the context.
                ProcessDependencyDataTransfers(externalReferenceDataTransferGenerationContext);

                return CreateDataTransfersInDependencyTree(externalReferenceDataTransferGenerationContext);
            }
            catch (Exception ex)
            {
                var message = String.Format("generating data transfer definitions for external method: {0} external reference name: {1}", externalMethod.Name, externalReference.Name);
                ExceptionLogger.LogException(ex, message);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IExternalProcessDefinition CreateMissingExternalProcess(Identifier missingModelId, LibraryDco libraryDco)
        {
            try
            {
                // Repeated requests for the same ID return the stored placeholder. On first
                // creation the delegate takes the next counter value and registers the placeholder
                // in ModelDefinitions under the current project's context, so placeholders are
                // numbered 0, 1, 2 in order of first request until the next clear.
                return mMissingExternalProcessDefinitions.GetOrAdd(missingModelId, currentModelId =>
                {
                    var definition = new MissingExternalProcessDefinition(currentModelId, libraryDco, GenerateBehaviorCounter());
                    ModelDefinitions.Add(currentModelId, definition, ProjectDefinition.Current.Context);
                    return definition;
                });
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating missing external process for ID [{0}]", missingModelId);
                throw;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Persist(IExternalProcessDefinition modelDefinition)
        {
            try
            {
                // The XML is written to the path taken from the definition's persistence details.
                // Save calls this before it updates the registry.
                var serializedModelDefinition = mExternalProcessDefinitionXmlSerializer.Serialize(modelDefinition);
                 Persist(serializedModelDefinition, modelDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "persisting external reference definition [{0}]", modelDefinition);
                throw;
            }
        }
        #endregion

        #region Utility

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessDependencyDataTransfers(ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext)
        {
            // Inputs and outputs are treated alike. Only properties whose type names an external
            // entity seed the map, so a method whose parameters all have built-in types produces
            // an empty map and no data transfers.
            var allExternalProperties = BuildPropertyListForExternalMethod(externalReferenceDataTransferGenerationContext.Method);

            var dependencyMap = new Dictionary<ExternalEntity, HashSet<ExternalEntity>>();
            if (allExternalProperties.IsNotEmpty())
            {
                foreach(var externalProperty in allExternalProperties)
                {
                    AddExternalPropertyToDependencyMap(externalProperty, dependencyMap, externalReferenceDataTransferGenerationContext.ExternalReferenceInformation);
                }
            }

            // At this point each entry lists only direct dependencies, meaning the base entity and
            // the entities of properties; this call extends each entry to everything reachable.
            PopulateDependencyMap(dependencyMap);

            externalReferenceDataTransferGenerationContext.DependencyMap = dependencyMap;
        }

        /// <summary>
        /// Computes the transitive closure by merging each dependency's set into its dependent's
        /// set, repeating until a full pass grows no set. Example: A→{B}, B→{C}, C→{}. The first
        /// pass adds C to A and sets the flag, the second pass changes nothing, and the loop ends.
        /// It always ends because sets only grow and hold at most one entry per key; in a cycle
        /// A↔B, each set comes to contain its own key.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PopulateDependencyMap(Dictionary<ExternalEntity, HashSet<ExternalEntity>> dependencyMap)
        {
            bool addictionalDependencyChanged;

            do
            {
                addictionalDependencyChanged = false;

                foreach (var depPair in dependencyMap)
                {
                    var currentDependencyHashset = depPair.Value;

                    // ToList takes a snapshot because UnionWith adds to the very set being
                    // enumerated; new entries are handled on the next pass. Only the value sets
                    // change, never the dictionary itself, so enumerating dependencyMap stays
                    // valid.
                    foreach (var currentDependency in currentDependencyHashset.ToList())
                    {
                        int originalCount = currentDependencyHashset.Count;

                        // The indexer always finds this key, because AddEntityToDependencyMap
                        // creates a map entry for every entity it places into any set.
                        currentDependencyHashset.UnionWith(dependencyMap[currentDependency]);
                        int newCount = currentDependencyHashset.Count;
                        if (originalCount != newCount)
                        {
                            addictionalDependencyChanged = true;
                        }
                    }
                }
            }
            while (addictionalDependencyChanged);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IList<ExternalProperty> BuildPropertyListForExternalMethod(ExternalMethod method)
        {
            // Inputs come before outputs, and duplicates are kept. They cause no extra work
            // because AddEntityToDependencyMap ignores entities it has already handled.
            var allExternalProperties = new List<ExternalProperty>();
            allExternalProperties.AddRange(method.Inputs);
            allExternalProperties.AddRange(method.Outputs);

            return allExternalProperties;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddExternalPropertyToDependencyMap(ExternalProperty currentExternalProperty, IDictionary<ExternalEntity, HashSet<ExternalEntity>> dependencyMap, ExternalReferenceDetailInformation referenceDetailInformation)
        {
            // Built-in property types and references without external entities are ignored.
            // Otherwise the first entity whose QualifiedEntityName exactly equals the property
            // type seeds the map, and a type with no matching entity adds nothing.
            if (!IsBuiltInType(currentExternalProperty) && referenceDetailInformation.ExternalEntities.IsNotEmpty())
            {
                var firstMatchingEntity = referenceDetailInformation.ExternalEntities.FirstOrDefault(currentExternalEntity => currentExternalEntity.QualifiedEntityName == currentExternalProperty.PropertyType);

                if (firstMatchingEntity != null)
                {
                    AddEntityToDependencyMap(firstMatchingEntity, dependencyMap, referenceDetailInformation);
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddEntityToDependencyMap(ExternalEntity entity, IDictionary<ExternalEntity, HashSet<ExternalEntity>> dependencyMap, ExternalReferenceDetailInformation referenceDetailInformation)
        {
            // if we have already handled this entity, don't do anything
            if (!dependencyMap.TryGetValue(entity, out var dependentEntityHashSet))
            {
                // The entry is created before any recursion, so a cycle stops at the TryGetValue
                // check instead of recursing forever. An example is A with a property of type B
                // while B has a property of type A.
                dependentEntityHashSet = new HashSet<ExternalEntity>();
                dependencyMap.Add(entity, dependentEntityHashSet);

                if (entity.BaseEntity != null)
                {
                    // The base entity is recorded as a dependency and walked in turn, so its
                    // skeleton exists when ProcessDependencyDefinition looks it up to set BasedOn.
                    dependentEntityHashSet.Add(entity.BaseEntity);
                    AddEntityToDependencyMap(entity.BaseEntity, dependencyMap, referenceDetailInformation);
                }

                if (entity.ExternalProperties.IsNotEmpty())
                {
                    foreach (var currentExternalProperty in entity.ExternalProperties)
                    {
                        // Uses the same rules as AddExternalPropertyToDependencyMap, so built-in
                        // and unmatched property types add no dependency.
                        var externalEntity = GetEntityForExternalProperty(currentExternalProperty, referenceDetailInformation);
                        if (externalEntity != null)
                        {
                            dependentEntityHashSet.Add(externalEntity);
                            AddEntityToDependencyMap(externalEntity, dependencyMap, referenceDetailInformation);
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ExternalEntity GetEntityForExternalProperty(ExternalProperty currentExternalProperty, ExternalReferenceDetailInformation referenceDetailInformation)
        {
            // Returns null for a built-in type, for a reference without entities, or when no
            // QualifiedEntityName equals the property type.
            if (!IsBuiltInType(currentExternalProperty) && referenceDetailInformation.ExternalEntities.IsNotEmpty())
            {
                return referenceDetailInformation.ExternalEntities.FirstOrDefault(currentExternalEntity => currentExternalEntity.QualifiedEntityName == currentExternalProperty.PropertyType);
            }

            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsBuiltInType(ExternalProperty currentExternalProperty)
        {
            // The test is case-insensitive. "String" lowercases to "string" and is built-in, while
            // "System.String" is not a key and is treated as an entity reference.
            return IsMappedType(currentExternalProperty.PropertyType);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsMappedType(string propertyType)
        {
            bool result = false;
            // An empty type name is never built-in.
            if (propertyType.IsNotEmpty())
            {
                result = mTypeMapping.ContainsKey(propertyType.ToLower());
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GenerateBehaviorCounter()
        {
            lock (mLockBehaviorGenerationCounter)
            {
                // Post-increment inside the lock returns the current value and then advances it,
                // so two callers never receive the same number; the first call after a reset
                // returns 0.
                return mExternalServiceBehaviorGenerationCounter++;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ClearMissingServices()
        {
            // Each placeholder leaves the registry before the cache is emptied; reversing these
            // steps would lose track of what to remove.
            foreach (var existingExternalProcessDefinition in mMissingExternalProcessDefinitions.Values)
            {
                RemoveDefinition(existingExternalProcessDefinition);
            }

            // Resetting the counter means the placeholders created after a clear are numbered from
            // 0 again.
            ResetBehaviorCounter();
            mMissingExternalProcessDefinitions.Clear();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetBehaviorCounter()
        {
            lock (mLockBehaviorGenerationCounter)
            {
                mExternalServiceBehaviorGenerationCounter = 0;
            }
        }
        #endregion


        #region DataTransfer Creation

        /// <summary>
        /// Phase one creates a skeleton for every entity in the map. Phase two gives each skeleton
        /// its base type and properties. Base and property types are resolved by name through
        /// GetExistingDataTransferDefinitionByName, which also searches the skeletons, so the order
        /// of the map keys does not matter. With an empty map both phases are skipped, and the
        /// result is built directly from the context's collections.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ExternalReferenceDataTransferGenerationResult CreateDataTransfersInDependencyTree(ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext)
        {

            if (externalReferenceDataTransferGenerationContext.DependencyMap.IsNotEmpty())
            {
                foreach (var currentDependencyTreeExternalEntity in externalReferenceDataTransferGenerationContext.DependencyMap.Keys)
                {
                    CreateDataTransferDefinitionInDependencyTree(currentDependencyTreeExternalEntity, externalReferenceDataTransferGenerationContext);
                }

                // Iterates the skeletons while ProcessDependencyMap writes only to
                // GeneratedDataTransferMap, Errors and Warnings, so the collection being
                // enumerated is left unchanged.
                foreach (KeyValuePair<DataTransferDefinition, ExternalEntity> mapPair in externalReferenceDataTransferGenerationContext.InitializedDataTransferMap)
                {
                    ProcessDependencyMap(mapPair.Key, mapPair.Value, externalReferenceDataTransferGenerationContext);
                }
            }

            return new ExternalReferenceDataTransferGenerationResult(externalReferenceDataTransferGenerationContext.DependencyMap, externalReferenceDataTransferGenerationContext.GeneratedDataTransferMap, externalReferenceDataTransferGenerationContext.Errors, externalReferenceDataTransferGenerationContext.Warnings);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CreateDataTransferDefinitionInDependencyTree(ExternalEntity currentExternalEntity, ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext)
        {
            // An entity is skipped when its EntityName already matches the ContractName of an
            // existing, pending or generated data transfer. Two entities with the same EntityName
            // in different namespaces therefore yield one skeleton, and an entity matching an
            // existing data transfer gets no new skeleton and resolves to that one later.
            if (GetExistingDataTransferDefinitionByName(currentExternalEntity.EntityName, externalReferenceDataTransferGenerationContext) == null)
            {
                var skelDefinition = CreateSkelDefinition(currentExternalEntity, externalReferenceDataTransferGenerationContext);
                externalReferenceDataTransferGenerationContext.InitializedDataTransferMap.Add(skelDefinition, currentExternalEntity);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ProcessDependencyMap(DataTransferDefinition dataTransferDefinition, ExternalEntity externalEntity, ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext)
        {
            bool success;
            string error;
            IList<string> warnings;

            // Completes the skeleton in place. On success it moves into GeneratedDataTransferMap
            // together with its warnings; otherwise only the error is recorded and the definition
            // is left out of the result map. Either way it stays in InitializedDataTransferMap, so
            // later name lookups can still find it.
            dataTransferDefinition = ProcessEntityToDataTransferDefinition(dataTransferDefinition, externalEntity, externalReferenceDataTransferGenerationContext, out success, out error, out warnings);
            
            if (success)
            {
                externalReferenceDataTransferGenerationContext.GeneratedDataTransferMap.Add(dataTransferDefinition, externalEntity);

                if (warnings.IsNotEmpty())
                {
                    externalReferenceDataTransferGenerationContext.Warnings.AddRange(warnings);
                }
            }
            else
            {
                externalReferenceDataTransferGenerationContext.Errors.Add(error);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IDataTransferDefinition GetExistingDataTransferDefinitionByName(string name, ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext)
        {
            // Lookup order is the context's existing data transfers, then skeletons, then
            // completed definitions, and the first ContractName match wins. The static Equals
            // accepts a null ContractName without throwing.
            IDataTransferDefinition dataTransferDefinition = externalReferenceDataTransferGenerationContext.ExistingDataTransfers.FirstOrDefault(dataTransfer => Equals(dataTransfer.ContractName, name));

            if (dataTransferDefinition == null)
            {
                dataTransferDefinition = externalReferenceDataTransferGenerationContext.InitializedDataTransferMap.Keys.FirstOrDefault(dataTransfer => Equals(dataTransfer.ContractName, name));
            }

            if (dataTransferDefinition == null)
            {
                dataTransferDefinition = externalReferenceDataTransferGenerationContext.GeneratedDataTransferMap.Keys.FirstOrDefault(dataTransfer => Equals(dataTransfer.ContractName, name));
            }

            return dataTransferDefinition;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DataTransferDefinition ProcessEntityToDataTransferDefinition(DataTransferDefinition dataTransferDefinition, ExternalEntity externalEntity, ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext, out bool success, out string errorMessage, out IList<string> warnings)
        {
            // The base link is set first, and properties are processed only when it succeeds. If
            // the base fails, warnings stay null, the error comes from
            // ProcessDependencyDefinition, and the instance passed in is returned unchanged.
            success = ProcessDependencyDefinition(dataTransferDefinition, externalEntity, externalReferenceDataTransferGenerationContext, out errorMessage);
            warnings = null;
            if (success)
            {
                success = ProcessExternalProperties(dataTransferDefinition, externalEntity, externalReferenceDataTransferGenerationContext, out errorMessage, out warnings);
            }

            return dataTransferDefinition;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private DataTransferDefinition CreateSkelDefinition(ExternalEntity entity, ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext)
        {
            LibraryDco libraryDco = externalReferenceDataTransferGenerationContext.ExternalReference.LibraryDefinition.LibraryDco;
            // One new GUID serves as the Id of both the data transfer and its entity definition.
            GuidIdentifier id = GuidIdentifier.NewGuid;
            var dataTransferEntityDefinition = new DataTransferEntityDefinition(null, id, libraryDco);
            var dataTransferDefinition = new DataTransferDefinition(entity.EntityName, id, externalReferenceDataTransferGenerationContext.ExternalReference, dataTransferEntityDefinition, libraryDco);
            // The entity's short name becomes the ContractName that name lookups compare against,
            // and its qualified name becomes the ContractType. The base type and properties are
            // added later by ProcessEntityToDataTransferDefinition.
            dataTransferDefinition.ContractName = entity.EntityName;
            dataTransferDefinition.ContractType = entity.QualifiedEntityName;
            // Each generated definition is tagged with the category of the external reference it
            // came from.
            dataTransferDefinition.Tags.Add(new Tag(externalReferenceDataTransferGenerationContext.ExternalReference.Category.TagName, TagType.Category));
            return dataTransferDefinition;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ProcessDependencyDefinition(IDataTransferDefinition dataTransferDefinition, ExternalEntity externalEntity, ExternalReferenceDataTransferGenerationContext generationContext, out string errorMessage)
        {
            // An entity without a base entity always succeeds here.
            bool success = true;
            errorMessage = null;
            if (externalEntity.BaseEntity != null)
            {
                // The base is found by its short EntityName. When nothing matches, the result is
                // false with a message naming both the base and this contract; when a match is
                // found, BasedOn is set and Refresh is called.
                var baseDefinition = GetExistingDataTransferDefinitionByName(externalEntity.BaseEntity.EntityName, generationContext);
                if (baseDefinition == null)
                {
                    success = false;
                    errorMessage = String.Format("No match found for Base Name: {0} for {1}", externalEntity.BaseEntity.EntityName, dataTransferDefinition.ContractName);
                }
                else
                {
                    dataTransferDefinition.BasedOn = baseDefinition;
                    dataTransferDefinition.Refresh();
                }
            }
            return success;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ProcessExternalProperties(IDataTransferDefinition dataTransferDefinition, ExternalEntity externalEntity, ExternalReferenceDataTransferGenerationContext generationContext, out string errorMessage, out IList<string> warnings)
        {
            bool success = true;
            warnings = null;
            errorMessage = null;
            // Properties are handled in order, and processing stops at the first failure, so later
            // properties are neither added nor warned about. With three properties where the
            // second type cannot become a type definition, the first is added and the error names
            // the second.
            foreach (var currentExternalProperty in externalEntity.ExternalProperties)
            {
                string warningMessage;
                success = ProcessExternalProperty(currentExternalProperty, dataTransferDefinition, generationContext, out warningMessage);
                if(warningMessage.IsNotEmpty())
                {
                    // The list is created only when a warning occurs, so null means the entity
                    // produced no warnings.
                    if (warnings.IsNullOrEmpty())
                    {
                        warnings = new List<string>();
                    }
                    warnings.Add(warningMessage);
                }
                if (!success)
                {
                    errorMessage = String.Format("Error on External Property Definition {0}. Property: {1}, Type: {2}", dataTransferDefinition.ContractName, currentExternalProperty.PropertyName, currentExternalProperty.PropertyType);
                    break;
                }
            }
            return success;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ProcessExternalProperty(ExternalProperty currentExternalProperty, IDataTransferDefinition dataTransferDefinition, ExternalReferenceDataTransferGenerationContext externalReferenceDataTransferGenerationContext, out string warningMessage)
        {
            bool result = false;
            warningMessage = null;
            // There are three outcomes. A non-built-in type naming no known external entity is
            // skipped with a warning and still counts as success. A type that resolves is added.
            // Anything else returns false, which ProcessExternalProperties turns into an error.
            if (PropertyRefersToExistingExternalEntity(currentExternalProperty, externalReferenceDataTransferGenerationContext.ExternalReferenceInformation))
            {
                result = true;
                warningMessage = String.Format("Warning. Skipped unknown property on External Entity Definition {0}. Property: {1}, Type: {2}", dataTransferDefinition.ContractName, currentExternalProperty.PropertyName, currentExternalProperty.PropertyType);
                // This means that the property in question references an external type that doesn't exist
                // We can't reasonably generate data transfer for this so skip it.
            }
            else
            {
                var typeDefinition = GetTypeForPropertyDefinition(currentExternalProperty, externalReferenceDataTransferGenerationContext);
                if(typeDefinition != null)
                {
                    result = true;
                    // The property is registered with its variable name, its property name, the
                    // original type string, the resolved type definition and its nullability.
                    dataTransferDefinition.Properties.AddDataTransferProperty(currentExternalProperty.VariableName, currentExternalProperty.PropertyName, currentExternalProperty.PropertyType, typeDefinition, currentExternalProperty.IsNullable, 0);
                }
            }
                    
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool PropertyRefersToExistingExternalEntity(ExternalProperty currentExternalProperty, ExternalReferenceDetailInformation externalReferenceDetailInformation)
        {
            // Returns true only for an unresolved reference: the type is not built-in, the
            // reference has entities, and no entity's QualifiedEntityName equals the type.
            // Example: "Ns.Order" against entities holding only "Ns.Customer" makes Exists false,
            // so the method returns true. Built-in types and references with no entities return
            // false.
            bool result = true;
            if (!IsBuiltInType(currentExternalProperty) && externalReferenceDetailInformation.ExternalEntities.IsNotEmpty())
            {
                result =  externalReferenceDetailInformation.ExternalEntities.Exists(externalEntity => externalEntity.QualifiedEntityName == currentExternalProperty.PropertyType);
            }

            return !result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ITypeDefinition GetTypeForPropertyDefinition(ExternalProperty currentExternalProperty, ExternalReferenceDataTransferGenerationContext generationContext)
        {
            ITypeDefinition typeDefinition = null;
            // A built-in type maps to a value type. Any other type must match the ContractName of
            // a data transfer by its unqualified name, and the type definition refers to that data
            // transfer only by Id, so it can point at a skeleton that is not complete yet.
            if (IsBuiltInType(currentExternalProperty))
            {
                typeDefinition = GetValueTypeForProperty(currentExternalProperty, generationContext.OperatingContext);
            }
            else
            {
                IDataTransferDefinition existingDataTransferDefinition = GetExistingDataTransferDefinitionByName(currentExternalProperty.UnqualifiedPropertyType, generationContext);
                if (existingDataTransferDefinition != null)
                {
                    typeDefinition = new LazyComplexTypeDefinition(existingDataTransferDefinition.Id); 
                }
            }

            // A list wraps the element type in an identifier keyed "List". For a list of "int",
            // the "Integer" type's Id is wrapped. A null element type stays null, even for a list.
            if (typeDefinition != null && currentExternalProperty.IsList)
            {
                typeDefinition = new LazyComplexTypeDefinition(CompoundIdentifier.CreateKeyed("List", typeDefinition.Id));
            }
            return typeDefinition;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ITypeDefinition GetValueTypeForProperty(ExternalProperty currentExternalProperty, IOperatingContext operatingContext)
        {
            return GetValueTypeForProperty(currentExternalProperty.PropertyType, operatingContext);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private ITypeDefinition GetValueTypeForProperty(string propertyType, IOperatingContext operatingContext)
        {
            ITypeDefinition result = null;
            if (propertyType.IsNotEmpty())
            {
                // Example: "Double" lowercases to "double", maps to "Decimal", and the result is
                // whatever FindByName returns for "Decimal". An empty or unmapped type gives null.
                string lcPropertyType = propertyType.ToLower();
                string mappedType;
                if (mTypeMapping.TryGetValue(lcPropertyType, out mappedType))
                {
                    result = TypeDefinitionService.Current.FindByName(mappedType, operatingContext);
                }
            }

            return result;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// The constructor's subscription makes this run at the start of every project load,
        /// dropping the previous project's placeholders and resetting their numbering before new
        /// ones are requested.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnProjectLoadBeginEvent(ProjectLoadBeginEventData obj)
        {
            ClearMissingServices();
        }

        #endregion
    }
}

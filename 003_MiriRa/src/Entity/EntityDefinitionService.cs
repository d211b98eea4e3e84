namespace MiriRa.Entity
{
    using Renravel.Common;
    using Renravel.Common.Attribute;
    using Renravel.Common.Collection;
    using Renravel.Common.Events;
    using Renravel.Common.Identifiers;
    using Renravel.Common.ServiceLocation;
    using Renravel.Common.Utility;
    using Renravel.Dal.Interface;
    using Renravel.Dal.Interface.DataCarrier;
    using Renravel.Dal.Interface.DataCarrier.Project;
    using MiriRa.BoundedContext;
    using MiriRa.Change;
    using MiriRa.Common;
    using MiriRa.CorrectionProcess;
    using MiriRa.Data;
    using MiriRa.Enumeration;
    using MiriRa.Events;
    using MiriRa.Process;
    using MiriRa.Project;
    using MiriRa.TypeDefinition;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Controls;
    using System.Xml.Linq;

    [SingletonAttribute]
    public class EntityDefinitionService : PropertiesProviderModelDefinitionServiceBase<IEntityDefinition>, IEntityDefinitionService
    {
        #region Fields

        /// <summary>
        /// The entity definition XML serializer
        /// </summary>
        private readonly IEntityDefinitionXmlSerializer entityDefinitionXmlSerializer;

        // The missing entity definition sync root
        private readonly object missingEntityDefinitionSyncRoot;

        // The missing entity cache
        private readonly ConcurrentDictionary<Identifier, IEntityDefinition> missingEntityDefinitions;

        // The child property cache
        private ConcurrentDictionary<IEntityDefinition, IEntityDefinition> childPropertyCache;

        // The count of modified missing entity definitions
        private int missingEntityModificationScore;
        #endregion Fields

        #region Constructors
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityDefinitionService" /> class.
        /// </summary>
        /// <param name="entityDefinitionXmlSerializer">The entity definition XML serializer.</param>
        public EntityDefinitionService(IEntityDefinitionXmlSerializer entityDefinitionXmlSerializer)
        {
            this.missingEntityDefinitionSyncRoot = new object();
            this.entityDefinitionXmlSerializer = entityDefinitionXmlSerializer;
            this.missingEntityDefinitions = new ConcurrentDictionary<Identifier, IEntityDefinition>();

            // The subscription is made once in the constructor, which fits the singleton lifetime
            // of this service.
            CompositeEventBase<ProjectLoadBeginEvent, ProjectLoadBeginEventData>.SubscribeUsing(this.OnProjectLoadBegin);
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// Gets the current.
        /// </summary>
        public static IEntityDefinitionService Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return ServiceFactory.Current.GetSingleton<IEntityDefinitionService>();
            }
        }

        /// <summary>
        /// Gets the type of the model.
        /// </summary>
        public override ModelType ModelType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ModelType.Entity; }
        }

        /// <summary>
        /// Gets the library definition service.
        /// </summary>
        private static ILibraryDefinitionService LibraryDefinitionService
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return global::MiriRa.Project.LibraryDefinitionService.Current; }
        }
        #endregion Properties

        #region Methods
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Saves all model definitions in a network.
        /// </summary>
        /// <param name="modelsToSave">The model to save as an <see cref="IEnumerable<ModelDefinition" /> to save.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="postSaveAction">The post save action.</param>
        public override void SaveAll(IEnumerable<IEntityDefinition> modelsToSave, IOperatingContext operatingContext, Action<IEntityDefinition> postSaveAction = null)
        {
            try
            {
                // Bases are saved before entities that derive from or extend them, so each Save
                // merges against an already updated base.
                var entityGraph = modelsToSave.OrderByInheritance();

                foreach (var entityDefinition in entityGraph)
                {
                    this.Save(entityDefinition, operatingContext);

                    // Execute the post save action
                    postSaveAction?.Invoke(entityDefinition);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "saving all models of type [{0}]", typeof(IEntityDefinition).Name);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds descendants of the base model definition using the specified operating context.
        /// </summary>
        /// <param name="baseEntity">The base entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>An IEnumerable of models that are descendants of the baseEntity.</returns>
        public IEnumerable<IEntityDefinition> FindDescendants(IEntityDefinition baseEntity, IOperatingContext operatingContext)
        {
            try
            {
                return this.FindDescendants(baseEntity, operatingContext, false);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding descendants of entity [{0}]", baseEntity);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds correction process descendants of the base model definition using the specified operating context.
        /// </summary>
        /// <param name="baseEntity">The base entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="inclusive">if set to <c>true</c> returns the entity definitions regardless of BasedOnIdentifier, including this one.</param>
        /// <returns>An IEnumerable of models that are correction process descendants of the baseEntity.</returns>
        public IEnumerable<IEntityDefinition> FindDescendants(IEntityDefinition baseEntity, IOperatingContext operatingContext, bool inclusive)
        {
            try
            {
                var descendants = new List<IEntityDefinition>();
                if (inclusive)
                {
                    descendants.Add(baseEntity);
                }

                var directDescendants = this.FindDirectDescendants(baseEntity, operatingContext);

                foreach (var directDescendant in directDescendants)
                {
                    descendants.Add(directDescendant);
                    // This is depth-first recursion through BasedOn only; an entity reached
                    // through two paths would appear twice.
                    descendants.AddRange(this.FindDescendants(directDescendant, operatingContext));
                }

                return descendants;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding descendants of entity [{0}] [inclusive: [{1}]]", baseEntity, inclusive);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds the direct descendants of a base model definition using the specified operating context.
        /// </summary>
        /// <param name="baseEntity">The base entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>An IEnumerable of models that are the direct descendants of the baseEntity.</returns>
        public IEnumerable<IEntityDefinition> FindDirectDescendants(IEntityDefinition baseEntity, IOperatingContext operatingContext)
        {
            try
            {
                return this.FindDirectDescendants(baseEntity, operatingContext, false);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding descendants of entity [{0}]", baseEntity);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds the direct descendants of a [baseEntity] and all logical descendants.
        /// </summary>
        /// <param name="baseEntity">The base entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="includeLogicalDescendants">if set to <c>true</c> includes logical descendants not in the inheritance chain.</param>
        /// <param name="inclusive">if set to <c>true</c> returns the entity definitions regardless of BasedOnIdentifier, including this one.</param>
        /// <returns>All directed descendants for the current and extended entities.</returns>
        public IEnumerable<IEntityDefinition> FindDirectDescendants(IEntityDefinition baseEntity, IOperatingContext operatingContext, bool includeLogicalDescendants, bool inclusive)
        {
            try
            {
                if (!includeLogicalDescendants)
                {
                    return this.FindDirectDescendants(baseEntity, operatingContext, inclusive);
                }

                var descendants = this.FindDirectDescendants(baseEntity, operatingContext, inclusive).ToList();
                var extensions = this.FindAllExtensions(baseEntity, operatingContext).ToList();

                if (extensions.IsNotEmpty())
                {
                    foreach (var extension in extensions)
                    {
                        // Direct descendants of each extension are added too. Entities deriving
                        // from a merged version then count as descendants of the base.
                        descendants.AddRange(this.FindDirectDescendants(extension, operatingContext));
                    }
                }

                return descendants;
            }
            catch (Exception exception)
            {
                var errorMessage = $"finding direct descendants of entity [{baseEntity}] [includeLogicalDescendants: {includeLogicalDescendants}, inclusive: {inclusive}].";
                ExceptionLogger.LogException(exception, errorMessage);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds the direct descendants using the specified operating context.
        /// </summary>
        /// <param name="baseEntity">The base entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="inclusive">if set to <c>true</c> returns the entity definitions regardless of BasedOnIdentifier, including this one.</param>
        /// <returns>An IEnumerable of models that are the direct descendants of the baseEntity.</returns>
        public IEnumerable<IEntityDefinition> FindDirectDescendants(IEntityDefinition baseEntity, IOperatingContext operatingContext, bool inclusive)
        {
            try
            {
                // Where is deferred. The predicate runs when the caller enumerates, outside this
                // try, so an exception raised there is not logged by this catch. The same holds
                // for the Identifier overload below.
                return this.RetrieveDefinitions(operatingContext).Where(definition => (inclusive && definition.Id == baseEntity.Id) || (definition.BasedOn != null && Equals(definition.BasedOn.Id, baseEntity.Id)));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding direct descendants of entity [{0}] [inclusive: [{1}]]", baseEntity, inclusive);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds the entity graph of a given ModelDefinition.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The Graph of the given ModelDefinition including the given ModelDefinition.</returns>
        public IEnumerable<IEntityDefinition> FindEntityGraph(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(entityDefinition, "entityDefinition");
                Guard.NullArgument(operatingContext, "operatingContext");

                var entityGraph = new List<IEntityDefinition>();
                // The walk starts from the registered instance for the Id, not the instance passed
                // in. This lets a modified copy being saved still find the stored graph.
                var queue = new List<IEntityDefinition> { this.FindById(entityDefinition.Id) };

                while (queue.IsNotEmpty())
                {
                    var current = queue.First();
                    entityGraph.Add(current);

                    // Traversal always uses the global context so no branch is cut off midway. The
                    // operating context is only applied to the finished list in the return.
                    var descendantEntities = this.FindDirectDescendants(current, GlobalContext.Current);

                    foreach (var descendantEntity in descendantEntities)
                    {
                        // Both lists are checked so an entity reachable through both derivation
                        // and extension is visited once.
                        if (!entityGraph.Contains(descendantEntity) && !queue.Contains(descendantEntity))
                        {
                            queue.Add(descendantEntity);
                        }
                    }

                    // If there is a merged entity (an extended entity) then this will need to be added as well
                    var mergedEntity = this.RetrieveDefinitions(GlobalContext.Current)
                                                .OfType<IExtendedEntityDefinition>()
                                                .FirstOrDefault(definition => definition.MergedFrom != null && definition.MergedFrom.Id == current.Id);

                    if (mergedEntity != null)
                    {
                        if (!entityGraph.Contains(mergedEntity) && !queue.Contains(mergedEntity))
                        {
                            queue.Add(mergedEntity);
                        }
                    }

                    // The head is removed only after its neighbours are queued. Together with
                    // First this gives FIFO order, so nearer entities come before farther ones in
                    // the result.
                    queue.Remove(current);
                }

                return entityGraph.InContext(operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding descendent graph for entity [{0}]", entityDefinition);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds the extended entities.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="inclusive">if set to <c>true</c> [inclusive].</param>
        /// <returns>
        /// An enumerable of extended entities.
        /// </returns>
        public IEnumerable<IEntityDefinition> FindExtensions(IEntityDefinition entityDefinition, IOperatingContext operatingContext, bool inclusive = false)
        {
            try
            {
                var entities = new List<IEntityDefinition>();
                if (inclusive)
                {
                    entities.Add(entityDefinition);
                }

                var current = entityDefinition;
                while (current != null)
                {
                    var currentEntityId = current.Id;
                    // Each step looks for the entity merged from the current one. The chain ends
                    // at the first entity nobody extends.
                    var extendedEntity = this.RetrieveDefinitions(operatingContext).OfType<IExtendedEntityDefinition>().FirstOrDefault(definition => definition.MergedFrom != null && definition.MergedFrom.Id == currentEntityId);
                    if (extendedEntity == null)
                    {
                        break;
                    }

                    entities.Add(extendedEntity);
                    current = extendedEntity;
                }

                return entities;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding extensions of entity [{0}] [inclusive: [{1}]]", entityDefinition, inclusive);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> FindDirectDescendants(Identifier baseEntityId, IOperatingContext operatingContext)
        {
            try
            {
                return this.RetrieveDefinitions(operatingContext).Where(definition => definition.BasedOn != null && baseEntityId == definition.BasedOn.Id);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding direct descendants of entity with ID [{0}]", baseEntityId);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Finds the parent of the [childEntity].
        /// </summary>
        /// <param name="childEntity">The child entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        /// The IEntityDefinition containing the parent property, or null.
        /// </returns>
        public IEntityDefinition FindParent(IEntityDefinition childEntity, IOperatingContext operatingContext)
        {
            try
            {
                var matchingChildProperty = this.FindNearestMatchingChildProperty(childEntity, operatingContext);
                return matchingChildProperty?.Owner as IEntityDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding parent of entity [{0}]", childEntity);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Determines the type of the [entityDefinition].
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The EntityType of the entity.</returns>
        public EntityType DetermineEntityType(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var entityType = EntityType.Root;

                if (entityDefinition.IsDerived)
                {
                    // Flags are OR-ed onto Root, so an entity can be derived and a child at the
                    // same time.
                    entityType |= EntityType.Derived;
                }

                var matchingChildProperty = this.FindNearestMatchingChildProperty(entityDefinition, operatingContext);

                if (matchingChildProperty != null)
                {
                    entityType |= EntityType.Child;

                    // List-ness comes from the root declaration of the child property, so an
                    // override inherits the list flag of the property it overrides.
                    var rootChildProperty = matchingChildProperty.FindRootProperty() as ChildEntityDefinitionProperty;

                    if (rootChildProperty != null && rootChildProperty.IsList)
                    {
                        entityType |= EntityType.List;
                    }
                }

                return entityType;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining type of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the aggregate translation keys.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        /// A list of all aggregate translation keys.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<string> FindAggregateTranslationKeys(IOperatingContext operatingContext)
        {
            try
            {
                var translationKeys = new ConcurrentBag<string>();

                this.RetrieveDefinitions(operatingContext)
                    .ForEachParallel(entityDefinition => this.CollectProcessTranslationKeys(entityDefinition, translationKeys, operatingContext));

                // The bag is filled in parallel from every entity and may hold the same key
                // several times. Distinct removes them; the order is unspecified.
                return translationKeys.Distinct().ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving the aggregate translation keys");
                throw;
            }
        }

        /// <summary>
        /// Saves the specified model definition.
        /// </summary>
        /// <param name="modelDefinition">The model to save as an <see cref="IEntityDefinition" />.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Save(IEntityDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(modelDefinition, "modelDefinition");
                Guard.State(modelDefinition.IsImmutable, "entity definition is immutable.");

                // The clone is taken before UpdateFrom changes the registered instance. The
                // EntitySavedEvent therefore carries the pre-save state as its first argument, or
                // null for a new entity.
                IEntityDefinition modificationCheck = null;
                var originalEntity = this.FindById(modelDefinition.Id);

                if (originalEntity != null)
                {
                    modificationCheck = originalEntity.Clone() as IEntityDefinition;
                }

                // The change is logged before any merge, while originalEntity still holds the
                // stored state.
                this.LogChange(originalEntity, modelDefinition, operatingContext);

                var isNewEntity = false;
                var entityGraph = new List<IEntityDefinition>();

                if (originalEntity == null)
                {
                    // New entity
                    originalEntity = modelDefinition;
                    isNewEntity = true;
                }
                else
                {
                    // Existing entity - handle merging changes
                    var dependentEntities = this.FindEntityGraph(modelDefinition, operatingContext);

                    foreach (var entity in dependentEntities)
                    {
                        // The entity being saved is excluded; it is merged directly into the
                        // registered instance below.
                        if (!entity.Equals(modelDefinition))
                        {
                            entityGraph.Add(entity.Clone() as IEntityDefinition);
                        }
                    }

                    // There are more entities to save, so merge the changes
                    originalEntity.UpdateFrom(modelDefinition, operatingContext);
                }

                // Persist the changes
                this.Persist(originalEntity);

                if (isNewEntity)
                {
                    // Add using the original entity since that has the most up-to-date definition with all the changes
                    this.AddAndRegisterEntity(originalEntity, operatingContext);
                }
                else
                {
                    // When this was an update also persist and update any dependent merged entities
                    this.SaveDependentEntities(originalEntity, entityGraph, operatingContext);
                }

                // Publish the EntitySavedEvent event indicating that an entity was saved
                CompositeEventBase<EntitySavedEvent, EntitySavedEventData>.PublishEvent(new EntitySavedEventData(modificationCheck, originalEntity));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "saving entity [{0}]", modelDefinition);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Deletes the specified model definition.
        /// </summary>
        /// <param name="modelDefinition">The model to delete as an <see cref="IModelDefinition" />.</param>
        /// <param name="operatingContext">The operating context.</param>
        public override void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var entityDefinition = modelDefinition as IEntityDefinition;
                this.LogChange(entityDefinition, null, operatingContext);
                base.Delete(modelDefinition, operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "deleting entity [{0}]", modelDefinition);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Retrieves the entities in inheritance order.
        /// </summary>
        /// <param name="entityDefinitions">The entity definitions.</param>
        /// <returns>
        /// The IList{ModelDefinition} of entities in inheritance order.
        /// </returns>
        public IList<IEntityDefinition> RetrieveEntitiesInInheritanceOrder(IEnumerable<IEntityDefinition> entityDefinitions)
        {
            try
            {
                var orderedEntities = new List<IEntityDefinition>();
                var inheritanceRules = new Queue<IEntityDefinition>(entityDefinitions);

                while (inheritanceRules.Count > 0)
                {
                    var handle = true;
                    var entity = inheritanceRules.Dequeue();
                    var inheritanceChain = this.FindAncestorGraph(entity).ToList();

                    // FindAncestorGraph includes the entity itself. It is removed here so an
                    // entity never blocks on itself in the intersection below.
                    inheritanceChain.Remove(entity);

                    // An entity is deferred while any of its own ancestors is still waiting in the
                    // queue, so every base comes out before its descendants. For example, with
                    // input [Child, Base], Child is dequeued, sees Base still queued and goes to
                    // the back; Base is emitted, then Child. This only finishes when no two
                    // waiting entities are each other's ancestors.
                    if (inheritanceRules.Intersect(inheritanceChain).Any())
                    {
                        handle = false;
                    }

                    if (handle)
                    {
                        orderedEntities.Add(entity);
                    }
                    else
                    {
                        inheritanceRules.Enqueue(entity);
                    }
                }

                return orderedEntities;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving entities in inheritance order");
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Determines whether the specified entity type supports enumerations.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        ///   <c>true</c> if the specified entity type supports enumerations; otherwise, <c>false</c>.
        /// </returns>
        public bool SupportsEnumerationEntries(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var entityType = this.DetermineEntityType(entityDefinition, operatingContext);

                // Only the exact values Root and Derived match here. A child combination falls
                // through to the flag test, which needs every bit of ChildList set, so a plain
                // child does not qualify.
                switch (entityType)
                {
                    case EntityType.Root:
                    case EntityType.Derived:
                        {
                            return true;
                        }
                }

                return entityType.HasFlag(EntityType.ChildList);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining whether entity [{0}] supports enumerations", entityDefinition);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Restores the entity name.
        /// </summary>
        /// <param name="entityDefinitionDco">The entity definition dco.</param>
        /// <returns>
        /// The entity name.
        /// </returns>
        public string GetEntityName(ModelDefinitionDco entityDefinitionDco)
        {
            try
            {
                var entityName = entityDefinitionDco.Name;

                // An extension definition can be stored without a name. It then takes the name of
                // the entity it extends; if that cannot be found, the empty name is returned.
                if (entityName.IsEmpty())
                {
                    // Get the extended entity interface
                    var extensionSourceId = this.entityDefinitionXmlSerializer.GetExtensionSourceId(entityDefinitionDco);

                    if (extensionSourceId != null)
                    {
                        // Restore the extended entity using the interface to establish the merged entity name
                        var extendedEntityDefinition = this.FindById(extensionSourceId);

                        if (extendedEntityDefinition != null)
                        {
                            entityName = extendedEntityDefinition.Name;
                        }
                    }
                }

                return entityName;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting entity name for {0}", entityDefinitionDco);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Loads all model definitions
        /// </summary>
        /// <param name="modelDefinitionDcos">The definitions data carrier objects.</param>
        /// <param name="operatingContext">The operating context.</param>
        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                var allModelIds = new HashSet<Identifier>(modelDefinitionDcos.Select(dco => dco.Id));
                var allLibraries = modelDefinitionDcos.Select(dco => dco.Library).ToHashSet();

                var modelLoadContext = new ModelLoadContext(allModelIds, allLibraries);

                // Entities are deserialized in dependency order, but forward references may still
                // come back as lazy wrappers. They are resolved below once everything is
                // registered.
                this.PerformDependencyLoad(modelDefinitionDcos, this.entityDefinitionXmlSerializer, currentModelDefinition =>
                {
                    // Deserialize the definition
                    var entityDefinition = this.entityDefinitionXmlSerializer.Deserialize(currentModelDefinition.ModelDefinitionXml, currentModelDefinition.Library, this.ModelDefinitions, modelLoadContext);

                    if (entityDefinition != null)
                    {
                        this.ModelDefinitions.Add(entityDefinition.Id, entityDefinition, operatingContext);
                    }
                });

                // Replace lazy TypeDefinitions and LazyEntityDefinitions
                foreach (var currentEntity in this.RetrieveDefinitions(GlobalContext.Current))
                {
                    // Replace lazy TypeDefinitions
                    foreach (SimpleEntityDefinitionProperty simpleProperty in currentEntity.Properties.SimpleProperties)
                    {
                        if (simpleProperty.DataType is LazyComplexTypeDefinition lazyComplexTypeDefinition)
                        {
                            simpleProperty.SetDataType(lazyComplexTypeDefinition.Unwrap());
                        }
                    }

                    // Replace lazy BasedOn definitions
                    if (currentEntity.BasedOn is LazyEntityDefinition basedOnLazyEntityDefinition)
                    {
                        currentEntity.SetBasedOn(basedOnLazyEntityDefinition.Unwrap());
                    }

                    foreach (var childEntityProperty in currentEntity.Properties.ChildEntityProperties)
                    {
                        // Replace lazy child entity definitions
                        if (childEntityProperty.ChildEntityDefinition is LazyEntityDefinition lazyEntityDefinition)
                        {
                            childEntityProperty.SetChildEntityDefinition(lazyEntityDefinition.Unwrap());
                        }
                    }
                }

                // Post-deserialization actions need the unwrapped graph, so they run last.
                this.ProcessPostDeserializationActions();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "loading entities");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Determines whether the process is a duplicate of another process with the same name.
        /// </summary>
        /// <param name="processDefinition">The process definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        public override bool IsDuplicateProcess(IProcessDefinition processDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var entity = processDefinition.Owner as IEntityDefinition;
                Guard.State(entity == null, "Owner needs to be an entity");

                var isDuplicate = false;
                if (!processDefinition.IsCorrectiveProcess)
                {
                    var baseProcess = processDefinition.FindRootProcess();

                    // Check to see if there is an override in the current entity
                    isDuplicate = entity.ProcessProperties.Any(behavior => behavior.Id != baseProcess.Id && behavior.Name == processDefinition.Name);

                    if (!isDuplicate)
                    {
                        // Check to see if there is an override in the model definitions derived from or extending from this entity
                        isDuplicate = this.FindDescendants(entity, operatingContext)
                                               .Any(descendant => descendant.ProcessProperties.Any(descendantBehavior => (descendantBehavior.Id != baseProcess.Id && descendantBehavior.Name == processDefinition.Name)));
                    }
                }

                return isDuplicate;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "checking whether the process [{0}] is a duplicate", processDefinition);
                throw;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]

        /// <summary>
        /// Determines whether an IEntityDefinition has been modified.
        /// </summary>
        /// <param name="updatedEntityDefinition">An updated IEntityDefinition.</param>
        /// <returns><c>True</c> if modified, <c>False</c> otherwise.</returns>
        public bool IsEntityModified(IEntityDefinition updatedEntityDefinition)
        {
            try
            {
                var originalEntityDefinition = this.FindById(updatedEntityDefinition.Id);

                if (originalEntityDefinition != null)
                {
                    var updatedEntityDefinitionXml = this.entityDefinitionXmlSerializer.Serialize(updatedEntityDefinition);
                    var originalEntityDefinitionXml = this.entityDefinitionXmlSerializer.Serialize(originalEntityDefinition);

                    // The comparison is structural on the serialized XML. Any difference the
                    // serializer emits, including ordering, counts as a modification.
                    return !XNode.DeepEquals(updatedEntityDefinitionXml, originalEntityDefinitionXml);
                }

                // An Id with no registered definition is always reported as modified.
                return true;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "checking if entity is modified [{0}]", updatedEntityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Removes all definitions and adds all core definitions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void RemoveAllDefinitions()
        {
            try
            {
                // The cache is dropped before definitions are removed, so no lookup can reuse
                // parents from the old set.
                this.childPropertyCache = null;
                this.RemoveMissingEntityDefinitions();
                base.RemoveAllDefinitions();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing all entity definitions");
                throw;
            }
        }

        /// <summary>
        /// Finds the ancestor graph of a given entity definition.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// The Entity Graph of the given entity including the given entity.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> FindAncestorGraph(IEntityDefinition entity)
        {
            try
            {
                Guard.NullArgument(entity);

                var entityGraph = new List<IEntityDefinition>();
                var queue = new Queue<IEntityDefinition>();
                queue.Enqueue(entity);

                while (queue.Count > 0)
                {
                    var current = queue.Dequeue();

                    if (!entityGraph.Contains(current))
                    {
                        entityGraph.Add(current);
                    }

                    // The queue check only prevents duplicates while waiting; the Contains check
                    // above keeps the result unique.
                    if (current is IExtendedEntityDefinition extendedDefinition && extendedDefinition.MergedFrom != null && !queue.Contains(extendedDefinition.MergedFrom))
                    {
                        queue.Enqueue(extendedDefinition.MergedFrom);
                    }

                    if (current.BasedOn != null && !queue.Contains(current.BasedOn))
                    {
                        queue.Enqueue(current.BasedOn);
                    }
                }

                return entityGraph;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding ancestor graph for entity [{0}]", entity);
                throw;
            }
        }

        /// <summary>
        /// Finds the ancestors of a given entity definition.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// The entity inheritance chain.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> FindAncestors(IEntityDefinition entity)
        {
            try
            {
                Guard.NullArgument(entity);

                var entityChain = new List<IEntityDefinition>();
                IEntityDefinition current = entity;
                entityChain.Add(current);

                // This follows BasedOn only, unlike FindAncestorGraph, which also follows merge
                // sources.
                while (current.BasedOn != null)
                {
                    current = current.BasedOn;
                    entityChain.Add(current);
                }

                return entityChain;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding ancestors of entity [{0}]", entity);
                throw;
            }
        }

        /// <summary>
        /// Finds last modified entity definition of a given entity definition.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <returns>The IEntityDefinition</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition FindLastModifiedExtension(IEntityDefinition entityDefinition)
        {
            try
            {
                // Get the most extended version of the current model
                var currentModelDefinition = ProjectDefinition.Current.ImplementationLibrary.EntityDefinitions.FirstOrDefault(currentEntity => currentEntity.Name == entityDefinition.Name);

                IEntityDefinition entityDefinitionResult = null;
                // Only ancestors sharing the name are considered, that is, the extension chain of
                // one entity. The first one marked different from its parent is returned, or null
                // if none is.
                var entityAncestors = this.FindAncestorGraph(currentModelDefinition).Where(currentEntityDefinition => currentEntityDefinition.Name == entityDefinition.Name).ToList();

                if (entityAncestors.Count > 0)
                {
                    foreach (var entity in entityAncestors)
                    {
                        if (entity.IsDifferentFromParent)
                        {
                            entityDefinitionResult = entity;
                            break;
                        }
                    }
                }

                return entityDefinitionResult;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding most extended version of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the most derived entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The matching IEntityDefinition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition FindMostDerivedEntity(string entityName, IOperatingContext operatingContext)
        {
            try
            {
                // Find the live version of the entity in the library context if we can
                var entity = this.FindAllByName(entityName).InContext(operatingContext).FirstOrDefault();

                if (entity != null)
                {
                    // Find the most extended version of the entity
                    var mostExtendedEntity = this.FindAncestorGraph(entity).LastOrDefault(currentEntityDefinition => currentEntityDefinition.Name == entityName);

                    if (mostExtendedEntity != null)
                    {
                        // There is a more extended version of the entity, so get the most derived subordinate of the extended entity instead
                        return this.FindEntityGraph(mostExtendedEntity, operatingContext).LastOrDefault(currentEntityDefinition => currentEntityDefinition.Name == entityName);
                    }
                }

                return null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding the most derived version of the entity [{0}]", entityName);
                throw;
            }
        }

        /// <summary>
        /// Finds the most extended version.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        /// The most extended version of the matching IEntityDefinition, or the same instance of that entity if it is not extended.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition FindMostExtendedVersion(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(entityDefinition);

                var current = entityDefinition;

                while (current != null)
                {
                    var currentEntity = current;
                    // The match is on MergedFromId, so an extension is found even when its
                    // MergedFrom reference has not been resolved.
                    var extendedEntity = this.RetrieveDefinitions(operatingContext).OfType<IExtendedEntityDefinition>().FirstOrDefault(definition => definition.MergedFromId == currentEntity.Id);
                    if (extendedEntity == null)
                    {
                        break;
                    }

                    current = extendedEntity;
                }

                // When there is no extension, the same instance comes back unchanged.
                return current;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding most extended version of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the most extended.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The inherited model.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition FindMostExtendedVersion(Identifier identifier, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(identifier);

                var entityDefinition = this.FindById(identifier);

                return this.FindMostExtendedVersion(entityDefinition, operatingContext);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding most extended version of entity [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        /// Finds all extensions of an entity definition.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="inclusive">Whether or not to include the provided [entityDefinition] in the result.</param>
        /// <returns>
        /// An IEnumerable of matching IEntityDefinition.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> FindAllExtensions(IEntityDefinition entityDefinition, IOperatingContext operatingContext, bool inclusive = false)
        {
            try
            {
                var extensions = new List<IEntityDefinition>();
                if (inclusive)
                {
                    extensions.Add(entityDefinition);
                }

                // Get the merged entities
                var currentEntity = entityDefinition as IExtendedEntityDefinition;
                // This walks backwards through the merge sources of the given entity first.
                while (currentEntity != null)
                {
                    if (currentEntity.MergedFrom != null)
                    {
                        extensions.Add(currentEntity.MergedFrom);
                    }

                    currentEntity = currentEntity.MergedFrom as IExtendedEntityDefinition;
                }

                // Also get all other extensions that are not merged
                extensions.AddRange(this.FindExtensions(entityDefinition, operatingContext));

                return extensions;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding all extensions of entity [{0}] [inclusive: [{1}]]", entityDefinition, inclusive);
                throw;
            }
        }

        /// <summary>
        /// Finds the entity definition by name using the specified operating context.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The Entity Definition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition FindByName(string entityName, IOperatingContext operatingContext)
        {
            try
            {
                return this.RetrieveDefinitions(operatingContext).FirstOrDefault(entity => entity.Name == entityName);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding entity named: '{0}'", entityName);
                throw;
            }
        }

        /// <summary>
        /// Finds the nearest matching child property.
        /// </summary>
        /// <param name="childEntity">The child entity.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        /// The nearest matching child property.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ChildEntityDefinitionProperty FindNearestMatchingChildProperty(IEntityDefinition childEntity, IOperatingContext operatingContext)
        {
            try
            {
                IEntityDefinition matchingEntity = null;
                ChildEntityDefinitionProperty matchingChildProperty = null;

                var queue = new Queue<IEntityDefinition>();
                queue.Enqueue(childEntity);

                var childPropertyCacheResult = this.FindAllMatchingChildPropertyEntityDefinition(operatingContext);

                while (matchingEntity == null && queue.Count > 0)
                {
                    var current = queue.Dequeue();

                    // The out argument fills matchingEntity, which is also the loop condition. The
                    // search stops at the first ancestor, in breadth-first order, that some parent
                    // holds as a child. An entity's own match is preferred over its merged-from
                    // source and base.
                    if (childPropertyCacheResult != null && childPropertyCacheResult.TryGetValue(current, out matchingEntity))
                    {
                        // This picks the parent's property whose type is the matched ancestor, not
                        // necessarily the original child. A derived child therefore resolves to
                        // the property declared for its nearest registered base.
                        matchingChildProperty = (from childEntityProperty in matchingEntity.Properties.ChildEntityProperties where childEntityProperty.PropertyTypeId == current.Id select childEntityProperty).FirstOrDefault();
                    }
                    else
                    {
                        // Both the merged-from source and the base are queued, so extensions and
                        // derivations are both walked upward when the entity itself is not a
                        // registered child.
                        if (current is IExtendedEntityDefinition extended && extended.MergedFrom != null)
                        {
                            queue.Enqueue(extended.MergedFrom);
                        }

                        if (current.BasedOn != null)
                        {
                            queue.Enqueue(current.BasedOn);
                        }
                    }
                }

                return matchingChildProperty;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding nearest matching child property of entity [{0}]", childEntity);
                throw;
            }
        }

        /// <summary>
        /// Finds the entities that are not directly derived or extended from the entity's inheritance chain.
        /// </summary>
        /// <param name="entityDefinition">The definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        /// The entities that are not directly derived or extended from the entity's inheritance chain.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IEntityDefinition> FindNonDependentEntityDefinitions(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var currentEntities = this.RetrieveDefinitions(operatingContext).ToList();

                // An entity outside the context leaves the list untouched; all definitions in
                // context are then returned.
                if (currentEntities.Any(entity => entity.Id == entityDefinition.Id))
                {
                    var derivedAndExtendedOrOverridesEntities = Current.FindDescendants(entityDefinition, operatingContext, true).ToList();
                    derivedAndExtendedOrOverridesEntities.AddRange(Current.FindAllExtensions(entityDefinition, operatingContext, true));

                    foreach (var entity in derivedAndExtendedOrOverridesEntities)
                    {
                        // The descendants and extensions are removed from the context list,
                        // including the entity itself, which inclusive mode already adds.
                        currentEntities.Remove(entity);
                    }

                    currentEntities.Remove(entityDefinition);
                }

                return currentEntities;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding entities that are not derived or extended from entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Persists the [entityDefinition] to disk.
        /// </summary>
        /// <param name="entityDefinition">The EntityDefinition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Persist(IEntityDefinition entityDefinition)
        {
            try
            {
                this.Persist(this.entityDefinitionXmlSerializer.Serialize(entityDefinition), entityDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Update enumeration entries.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateEnumerationEntries(IEntityDefinition entityDefinition, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            try
            {
                var versionControlStatuses = this.ObtainDependentEnumerationEntityVersionControlStatus(entityDefinition, operatingContext, projectDefinition);

                if (this.IsEnumerationEntryUpdateAvailable(versionControlStatuses))
                {
                    // This is a deferred query over all entity-type entries, including
                    // entityDefinition itself; it is filtered out in the loop below. It is
                    // enumerated only after SaveModel, so it reflects the statuses gathered before
                    // the save.
                    var entitiesToCheckOut = versionControlStatuses.Where(status => status.Key.ModelType == ModelType.Entity).Select(status => status.Key as IEntityDefinition);

                    // Every component with this flag is checked out before any save, so all files
                    // are writable before SaveModel starts.
                    foreach (var entityToCheckOut in versionControlStatuses.Where(status => status.Value.HasFlag(VersionControlStatus.CheckedOutToCurrentUser)))
                    {
                        LibraryDefinitionService.CheckOut(entityToCheckOut.Key, projectDefinition);
                    }

                    // The edited entity is saved first; the extensions carrying enumeration
                    // entries are then re-based on it.
                    LibraryDefinitionService.SaveModel(entityDefinition, operatingContext, projectDefinition);

                    var entities = new List<IEntityDefinition>();

                    foreach (var entity in entitiesToCheckOut)
                    {
                        // Clones are updated rather than the registered extensions, so
                        // UpdateEntityGraph can merge them back through UpdateFrom.
                        if (!entity.Equals(entityDefinition))
                        {
                            entities.Add(entity.Clone() as IEntityDefinition);
                        }
                    }

                    if (entities.IsNotEmpty())
                    {
                        this.UpdateDependentEnumerationEntities(entities, operatingContext, projectDefinition);
                    }
                }
            }
            catch (Exception exception)
            {
                var errorMessage = $"updating enumeration entries on entity [{entityDefinition}]";
                ExceptionLogger.LogException(exception, errorMessage);
                throw;
            }
        }

        /// <summary>
        /// Determines whether this instance can modify enumeration key.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>
        ///   <c>true</c> if this instance can modify enumeration key; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanModifyEnumerationKey(IEntityDefinition entityDefinition, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            try
            {
                var versionControlStatuses = this.ObtainDependentEnumerationEntityVersionControlStatus(entityDefinition, operatingContext, projectDefinition);
                return this.IsEnumerationEntryUpdateAvailable(versionControlStatuses);
            }
            catch (Exception exception)
            {
                var errorMessage = $"determining whether enumeration name source property on entity [{entityDefinition}] can be modified";
                ExceptionLogger.LogException(exception, errorMessage);
                throw;
            }
        }

        /// <summary>
        /// Applies the remove correction process refactoring.
        /// </summary>
        /// <param name="eventDefinition">The event definition.</param>
        /// <param name="correctionType">Type of the correction.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>True if successfully updated all required definitions made available for modification. False otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ApplyRemoveCorrectionProcessRefactoring(EventDefinition eventDefinition, CorrectionType correctionType, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            try
            {
                Guard.State(correctionType == CorrectionType.None, "Correction type cannot be None.");

                var isRedo = correctionType == CorrectionType.Redo;

                var versionControlStatusCollection = new List<IModelDefinition>
                {
                    eventDefinition.Owner,
                    isRedo ? eventDefinition.RedoProcessDefinition : eventDefinition.ReversalProcessDefinition
                };

                var versionControlStatuses = ProjectLocationService.Current.GetVersionControlStatuses(projectDefinition, versionControlStatusCollection);

                return this.ApplySimpleRedacts(versionControlStatuses, projectDefinition, operatingContext, () =>
                {
                    if (isRedo)
                    {
                        eventDefinition.RedoProcessDefinition = null;
                    }
                    else
                    {
                        eventDefinition.ReversalProcessDefinition = null;
                    }
                });
            }
            catch (Exception exception)
            {
                var errorMessage = $"applying remove {correctionType} process refactoring to event [{eventDefinition}].";
                ExceptionLogger.LogException(exception, errorMessage);
                throw;
            }
        }

        /// <summary>
        /// Applies the remove event refactoring.
        /// </summary>
        /// <param name="eventDefinition">The event definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>True if successfully updated all required definitions made available for modification. False otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ApplyRemoveEventRefactoring(EventDefinition eventDefinition, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            try
            {
                var versionControlStatuses = this.InitializeVersionControlStatusCollection(eventDefinition, projectDefinition);

                // The owner entity must be present in the returned statuses; First throws
                // otherwise.
                var parent = versionControlStatuses.First(status => status.Key is IEntityDefinition).Key as IEntityDefinition;

                return this.ApplySimpleRedacts(versionControlStatuses, projectDefinition, operatingContext, () =>
                {
                    // Remove the event from the owner
                    parent.Events.RemoveEvent(eventDefinition.Id);
                });
            }
            catch (Exception exception)
            {
                var errorMessage = $"applying remove event refactoring to event [{eventDefinition}].";
                ExceptionLogger.LogException(exception, errorMessage);
                throw;
            }
        }

        /// <summary>
        /// Finds the first ancestor using a different name.
        /// </summary>
        /// <param name="entity">The entity.</param>
        /// <returns>
        /// The first ancestor using a different name.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition FindFirstAncestorWithDifferentName(IEntityDefinition entity)
        {
            try
            {
                return this.FindAncestorGraph(entity).FirstOrDefault(currentAncestor => currentAncestor.Name != entity.Name);
            }
            catch (Exception exception)
            {
                var errorMessage = $"finding first ancestor entity [{entity}] with a different name";
                ExceptionLogger.LogException(exception, errorMessage);
                throw;
            }
        }

        /// <summary>
        /// Creates the data entries from enumerations.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <returns>A list of data entries.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DataEntry> CreateDataEntriesFromEnumerations(IEntityDefinition entityDefinition)
        {
            try
            {
                var dataEntries = new List<DataEntry>();

                if (entityDefinition is IEnumerationEntityDefinition enumerationEntityDefinition &&
                    enumerationEntityDefinition.EnumerationEntries.IsNotEmpty())
                {
                    foreach (var enumerationEntry in enumerationEntityDefinition.EnumerationEntries)
                    {
                        // Columns are built from property names, not property Ids, unlike the Id
                        // lookup in ValidateDataEntry.
                        var dataEntry = new DataEntry(DataEntryType.Enumeration, enumerationEntry.Id, entityDefinition.Properties.Select(property => Identifier.Parse(property.Name)), entityDefinition);

                        // Set the data values
                        foreach (var keyValuePair in enumerationEntry.DataValues)
                        {
                            // The indexer assumes every stored key names a property of the entity.
                            // The entry's columns come from the property names parsed as
                            // Identifiers, so a stale key throws.
                            dataEntry.DataValues[Identifier.Parse(keyValuePair.Key)].Value = keyValuePair.Value;
                        }

                        dataEntries.Add(dataEntry);
                    }
                }

                return dataEntries;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception,  "creating data entries from enumerations for entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Creates the data entries from events.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <returns>A list of data entries.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<DataEntry> CreateDataEntriesFromEvents(IEntityDefinition entityDefinition)
        {
            try
            {
                var dataEntries = new List<DataEntry>();

                var properties = new List<Identifier>
                {
                    Identifier.Parse("Name"),
                    Identifier.Parse("DisplayName"),
                    Identifier.Parse("Tags"),
                    Identifier.Parse("ExecutionPriority"),
                    Identifier.Parse("InputView"),
                    Identifier.Parse("ResultView")
                };

                if (entityDefinition.Events.IsNotEmpty())
                {
                    foreach (var eventDefinition in entityDefinition.Events)
                    {
                        var dataEntry = new DataEntry(DataEntryType.Event, eventDefinition.Id, properties, entityDefinition);

                        // The event columns are fixed. Each key here must match one in the
                        // properties list above, or the indexer throws.
                        dataEntry.DataValues[Identifier.Parse("Name")].Value = eventDefinition.TryGetName();
                        dataEntry.DataValues[Identifier.Parse("DisplayName")].Value = eventDefinition.DisplayName;
                        dataEntry.DataValues[Identifier.Parse("Tags")].Value = eventDefinition.Tags;
                        dataEntry.DataValues[Identifier.Parse("ExecutionPriority")].Value = eventDefinition.ExecutionPriority;
                        // A missing view leaves the column null rather than throwing.
                        dataEntry.DataValues[Identifier.Parse("InputView")].Value = eventDefinition.InputView?.ViewUrl;
                        dataEntry.DataValues[Identifier.Parse("ResultView")].Value = eventDefinition.ResultView?.ViewUrl;

                        dataEntries.Add(dataEntry);
                    }
                }

                return dataEntries;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating data entries from events for entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Creates the missing entity.
        /// </summary>
        /// <param name="missingModelId">The missing model id.</param>
        /// <param name="libraryDco">The library dco.</param>
        /// <param name="baseModelDefinition">The base model definition.</param>
        /// <returns>An entity definition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition CreateMissingEntity(Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
        {
            try
            {
                return this.CreateMissingEntity(null, missingModelId, libraryDco, baseModelDefinition);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating missing entity for ID [{0}]", missingModelId);
                throw;
            }
        }

        /// <summary>
        /// Creates the missing entity.
        /// </summary>
        /// <param name="entityName">Name of the entity.</param>
        /// <param name="missingModelId">The missing model id.</param>
        /// <param name="libraryDco">The library dco.</param>
        /// <param name="baseModelDefinition">The base model definition.</param>
        /// <returns>An entity definition.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEntityDefinition CreateMissingEntity(string entityName, Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
        {
            try
            {
                // ConcurrentDictionary.GetOrAdd can run its factory more than once when two
                // threads ask for the same missing Id at the same moment, and keeps only one
                // result. The AddAndRegisterEntity call inside the factory is a side effect, so it
                // can run for an instance that is then not the one returned. Any change to the
                // registration step has to tolerate that.
                var cachedDefinition = this.missingEntityDefinitions.GetOrAdd(missingModelId, currentModelId =>
                {
                    var result = new MissingEntityDefinition(currentModelId, libraryDco, this.IncrementMissingEntityAndRetrieveModificationScore(), entityName);

                    this.AddAndRegisterEntity(result, ProjectDefinition.Current.Context);

                    return result;
                });

                var sourceEntity = baseModelDefinition as IEntityDefinition;

                // BasedOn is set on every call, cached hits included, so the last caller's base
                // wins. When baseModelDefinition is not an IEntityDefinition, sourceEntity is null
                // and BasedOn is cleared even though baseModelDefinition itself is non-null.
                if (cachedDefinition != null && baseModelDefinition != null)
                {
                    cachedDefinition.BasedOn = sourceEntity;
                }

                return cachedDefinition;       
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating missing entity for ID [{0}]", missingModelId);
                throw;
            }
        }

        /// <summary>
        /// Finds the process property overrides.
        /// </summary>
        /// <param name="processProperty">The process property.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>A list of process definitions.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<IProcessDefinition> FindProcessPropertyOverrides(ProcessEntityDefinitionProperty processProperty, IOperatingContext operatingContext)
        {
            try
            {
                var currentEntity = Current.FindById(processProperty.Owner.Id);
                var entityGraph = Current.FindDescendants(currentEntity, operatingContext).ToList();
                var processDefinitions = new List<IProcessDefinition>();

                foreach (var entityDefinition in entityGraph)
                {
                    // Signature providers are excluded, leaving only overrides; the owner itself
                    // is not in the descendant list.
                    var processPropertyOverride = entityDefinition.ProcessProperties.FirstOrDefault(property => property.Name == processProperty.Name && property.IsSignatureProvider == false);
                    if (processPropertyOverride != null)
                    {
                        processDefinitions.Add(processPropertyOverride.ProcessDefinition);
                    }
                }

                return processDefinitions;
            }
            catch (Exception exception)
            {
                var errorMessage = $"finding overrides for the process property [{processProperty.Name}] on entity [{processProperty.Owner.Name}]";
                ExceptionLogger.LogException(exception, errorMessage);
                throw;
            }
        }

        /// <summary>
        /// Gets the data value column type.
        /// </summary>
        /// <param name="property">The property.</param>
        /// <returns>The data value column type.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataValueColumnType GetDataValueColumnType(EntityDefinitionProperty property)
        {
            try
            {
                if (property is SimpleEntityDefinitionProperty simpleProperty)
                {
                    var propertyTypeDefinition = simpleProperty.DataType;
                    var isList = false;

                    if (propertyTypeDefinition.IsList())
                    {
                        // A list is unwrapped to its element type. A list of enumeration entities
                        // yields EntityList, not Enumeration, because the list check comes first
                        // below.
                        propertyTypeDefinition = propertyTypeDefinition.InnerTypeDefinition;
                        isList = true;
                    }

                    if (propertyTypeDefinition.Classification.HasFlag(TypeDefinitionClassification.Entity))
                    {
                        if (isList == false)
                        {
                            if (propertyTypeDefinition.ModelDefinition is IEnumerationEntityDefinition)
                            {
                                return DataValueColumnType.Enumeration;
                            }

                            return DataValueColumnType.Entity;
                        }

                        return DataValueColumnType.EntityList;
                    }

                    if (propertyTypeDefinition is CurrencyTypeDefinition)
                    {
                        return DataValueColumnType.Currency;
                    }

                    if (propertyTypeDefinition is DateTypeDefinition)
                    {
                        return DataValueColumnType.Date;
                    }

                    if (propertyTypeDefinition is DecimalTypeDefinition)
                    {
                        return DataValueColumnType.Decimal;
                    }

                    if (propertyTypeDefinition is IntegerTypeDefinition)
                    {
                        return DataValueColumnType.Integer;
                    }

                    if (propertyTypeDefinition is SequenceTypeDefinition)
                    {
                        return DataValueColumnType.Sequence;
                    }

                    if (propertyTypeDefinition is TextTypeDefinition)
                    {
                        return DataValueColumnType.Text;
                    }
                }

                if (property is ChildEntityDefinitionProperty childProperty)
                {
                    if (childProperty.IsList)
                    {
                        return DataValueColumnType.ChildList;
                    }

                    return DataValueColumnType.Child;
                }

                // Properties that are neither simple nor child, or simple types not matched above,
                // yield None, and validation then applies no type rule to them.
                return DataValueColumnType.None;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting the data value column type for property [{0}]", property);
                throw;
            }
        }

        /// <summary>
        /// Validates the data entry.
        /// </summary>
        /// <param name="dataEntry">The data entry.</param>
        /// <returns>A list of validation results.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ValidationResult> ValidateDataEntry(DataEntry dataEntry)
        {
            try
            {
                var result = new List<ValidationResult>();

                foreach (var dataValue in dataEntry.DataValues)
                {
                    // Properties are matched by Id, so a renamed property keeps its data while a
                    // removed one is flagged.
                    var currentProperty = ((IPropertiesProviderModelDefinition)dataEntry.Owner).Properties.FirstOrDefault(property => property.Id == dataValue.PropertyId);

                    if (currentProperty == null)
                    {
                        // Values left on a property that no longer exists are reported only when
                        // they hold data. Empty leftovers are ignored silently.
                        if (!this.AreEntityValuesEmpty(dataValue))
                        {
                            var validationResult = new ValidationResult(false, "Data entered for property that no longer exists on " + dataEntry.Owner.Name);
                            result.Add(validationResult);
                        }
                    }
                    else
                    {
                        var validationResult = this.ValidateDataValue(dataValue, currentProperty);

                        if (!validationResult.IsValid)
                        {
                            result.Add(validationResult);
                        }
                    }
                }

                return result;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "validating data entry of entity [{0}]", dataEntry.Owner);
                throw;
            }
        }

        /// <summary>
        /// Validates the data entries.
        /// </summary>
        /// <param name="dataEntries">The data entries.</param>
        /// <returns>A list of validation results.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<ValidationResult> ValidateDataEntries(IEnumerable<DataEntry> dataEntries)
        {
            try
            {
                var result = new List<ValidationResult>();

                foreach (var dataEntry in dataEntries)
                {
                    var validationResults = this.ValidateDataEntry(dataEntry);
                    if (validationResults.IsNotEmpty())
                    {
                        result.AddRange(validationResults);
                    }
                }

                return result;
            }
            catch (Exception exception)
            {
                var message = "validating data entries";
                // Reading the first entry is wrapped so a failing enumeration cannot replace the
                // original exception being logged.
                var dataEntry = ExceptionLogger.Try(() => dataEntries.FirstOrDefault());

                if (dataEntry != null)
                {
                    message = $"validating data entries of entity [{dataEntry.Owner}]";
                }

                ExceptionLogger.LogException(exception, message);
                throw;
            }
        }

        /// <summary>
        /// Saves the entity graph.
        /// </summary>
        /// <param name="entityDefinitions">The entity definitions.</param>
        /// <param name="filePathCollection">The export path.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SaveEntityGraph(IList<IEntityDefinition> entityDefinitions, Dictionary<IEntityDefinition, string> filePathCollection, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(entityDefinitions, "entityDefinitions");
                Guard.NullArgument(filePathCollection, "filePathCollection");

                var sortedEntityDefinitions = this.UpdateEntityGraph(entityDefinitions.ToList(), operatingContext);

                foreach (var entityDefinition in sortedEntityDefinitions)
                {
                    // Every entity returned must have a path in the collection, keyed by the
                    // instance returned from UpdateEntityGraph.
                    Guard.State(!filePathCollection.TryGetValue(entityDefinition, out var file), "File name must be provided");

                    this.Persist(this.entityDefinitionXmlSerializer.Serialize(entityDefinition), file);
                }
            }
            catch (Exception exception)
            {
                var path = ExceptionLogger.Try(() => Convert.ToString(entityDefinitions.FirstOrDefault()));
                ExceptionLogger.LogException(exception, "saving entity graph of entity [{0}]", path);
                throw;
            }
        }

        /// <summary>
        /// Retrieves the process graph.
        /// </summary>
        /// <param name="processDefinition">The process definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>
        /// The entity graph process definitions.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override IList<IProcessDefinition> RetrieveProcessGraph(IProcessDefinition processDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var owner = processDefinition.Owner as IEntityDefinition;

                var entityGraph = this.FindEntityGraph(owner, operatingContext);

                var processDefinitions = new List<IProcessDefinition>();

                foreach (var entity in entityGraph)
                {
                    // Only local implementations count, so inherited copies of the same process
                    // are not repeated in the graph.
                    var processProperty = entity.ProcessProperties.FirstOrDefault(property => property.Name == processDefinition.Name && property.IsLocalImplementation);
                    if (processProperty != null)
                    {
                        processDefinitions.Add(processProperty.ProcessDefinition);
                    }
                }

                return processDefinitions;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving the process graph for [{0}]", processDefinition);
                throw;
            }
        }

        /// <summary>
        /// Logs the change.
        /// </summary>
        /// <param name="originalDefinition">The original definition.</param>
        /// <param name="changedDefinition">The changed definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void LogChange(IEntityDefinition originalDefinition, IEntityDefinition changedDefinition, IOperatingContext operatingContext)
        {
            // Changes are recorded in history only for Core projects; other project types skip
            // logging entirely.
            if (ProjectDefinition.Current.ProjectType == ProjectType.Core)
            {
                ChangeHistoryService.Current.LogChange(originalDefinition, changedDefinition, operatingContext);
            }
        }

        /// <summary>
        /// Called when [timestamp updated].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnTimestampUpdated()
        {
            base.OnTimestampUpdated();
            // The cache maps child to parent built from definitions that may have just changed, so
            // it is dropped and rebuilt on next use.
            this.childPropertyCache = null; // Clear the child property cache as well since it might've been out of date
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int IncrementMissingEntityAndRetrieveModificationScore()
        {
            int returnValue;

            lock (this.missingEntityDefinitionSyncRoot)
            {
                // Post-increment hands out the value before the increment. The first placeholder
                // after a reset gets 0, the next gets 1, and so on. The lock keeps two concurrent
                // GetOrAdd factories from ever receiving the same score.
                returnValue = this.missingEntityModificationScore++;
            }

            return returnValue;
        }

        /// <summary>
        /// Checks out the owning entity, applies the redacts, deletes the affected processes and saves the entity.
        /// </summary>
        /// <param name="entitiesToCheckOut">The entities to check out.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="redact">The redact to apply.</param>
        /// <returns>True if successfully modified all dependent entities. False otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ApplySimpleRedacts(Dictionary<IEditableComponent, VersionControlStatus> entitiesToCheckOut, IProjectDefinition projectDefinition, IOperatingContext operatingContext, Action redact)
        {
            // If any component is unavailable, nothing is checked out, changed or deleted, and
            // false is returned.
            if (!this.IsEnumerationEntryUpdateAvailable(entitiesToCheckOut))
            {
                return false;
            }

            var entityStatus = entitiesToCheckOut.First(status => status.Key is IEntityDefinition);
            var entityToUpdate = entityStatus.Key as IEntityDefinition;

            // Only an entity whose status carries this flag is checked out before editing.
            if (entityStatus.Value.HasFlag(VersionControlStatus.CheckedOutToCurrentUser))
            {
                LibraryDefinitionService.CheckOut(entityToUpdate, projectDefinition);
            }

            // Apply redacts
            redact();

            // Every process definition in the status collection is deleted, which covers the
            // correction processes tied to the event.
            foreach (var entity in entitiesToCheckOut.Where(dependentDefinition => dependentDefinition.Key.ModelType == ModelType.Process))
            {
                LibraryDefinitionService.Delete(entity.Key, projectDefinition, operatingContext);
            }

            // Save merges its argument into the registered instance with UpdateFrom, so a separate
            // clone is passed rather than the registered instance itself.
            var clonedEntityDefinition = (EntityDefinition)entityToUpdate.Clone();

            this.Save(clonedEntityDefinition, operatingContext);


            return true;
        }

        /// <summary>
        /// Adds the entity to the model definitions and registers the model types of its extensions.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddAndRegisterEntity(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The entity is marked immutable only after it is added to the registered
                // definitions.
                this.ModelDefinitions.Add(entityDefinition.Id, entityDefinition, operatingContext);

                if (!entityDefinition.IsImmutable)
                {
                    entityDefinition.IsImmutable = true;
                }

                // Extensions are registered as model types so type references to them resolve.
                foreach (var extension in this.FindAllExtensions(entityDefinition, operatingContext))
                {
                    TypeDefinitionService.Current.RegisterModelType(extension, operatingContext);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "registering entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the parent entity of every locally implemented child entity.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>A dictionary of child entities along with their parent entity.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IDictionary<IEntityDefinition, IEntityDefinition> FindAllMatchingChildPropertyEntityDefinition(IOperatingContext operatingContext)
        {
            // The cache is rebuilt only when it is null or empty, and it is cleared by
            // OnTimestampUpdated and RemoveAllDefinitions. Once built, it reflects the operating
            // context of the call that built it; later calls with another context reuse it
            // unchanged.
            if (this.childPropertyCache == null || this.childPropertyCache.Count == 0)
            {
                var childEntitiesByParent = this.RetrieveDefinitions(operatingContext).ToDictionary(
                    entity => entity,
                    entity => entity.Properties.ChildEntityProperties.Where(property => property.DetermineIfLocalImplementation(false)).Select(property => property.ChildEntityDefinition));

                this.childPropertyCache = new ConcurrentDictionary<IEntityDefinition, IEntityDefinition>();

                foreach (var parentEntry in childEntitiesByParent)
                {
                    var parent = parentEntry.Key;

                    foreach (var childEntity in parentEntry.Value)
                    {
                        // Indexer assignment rather than Add, so a child entity used by several
                        // parents does not throw. The parent enumerated last wins.
                        this.childPropertyCache[childEntity] = parent;
                    }
                }
            }

            return this.childPropertyCache;
        }

        /// <summary>
        /// Replaces the saved entity and updates its dependent entities.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="dependentEntities">The dependent entities.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SaveDependentEntities(IEntityDefinition entityDefinition, List<IEntityDefinition> dependentEntities, IOperatingContext operatingContext)
        {
            try
            {
                this.ReplaceDefinition(entityDefinition, operatingContext);

                if (!dependentEntities.IsNullOrEmpty())
                {
                    this.UpdateEntityGraph(dependentEntities.ToList(), operatingContext);
                }
            }
            catch (Exception exception)
            {
                var entityName = ExceptionLogger.Try(() => Convert.ToString(entityDefinition));
                ExceptionLogger.LogException(exception, "updating entity definition [{0}]", entityName);
                throw;
            }
        }

        /// <summary>
        /// Updates the registered entities from the given entity graph.
        /// </summary>
        /// <param name="entityGraph">The entity graph.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>The updated entities.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<IEntityDefinition> UpdateEntityGraph(List<IEntityDefinition> entityGraph, IOperatingContext operatingContext)
        {
            try
            {
                Guard.NullArgument(entityGraph, "entityGraph");

                var updatedEntities = new List<IEntityDefinition>();

                foreach (var entity in entityGraph)
                {
                    // The entity is re-pointed at the registered base before merging, so
                    // UpdateFrom works against current inherited members.
                    this.RefreshEntity(entity);

                    // FindById must return a registered entity for every graph member; a null here
                    // throws inside this try.
                    var originalEntity = this.FindById(entity.Id);
                    originalEntity.UpdateFrom(entity, operatingContext);
                    updatedEntities.Add(originalEntity);

                    // Re-registering each entity as it is updated means later entities in the list
                    // see earlier ones through FindById. The list order therefore matters for the
                    // re-basing.
                    this.ReplaceDefinition(originalEntity, operatingContext);
                }

                return updatedEntities;
            }
            catch (Exception exception)
            {
                var entityName = ExceptionLogger.Try(() => Convert.ToString(entityGraph.FirstOrDefault()));
                ExceptionLogger.LogException(exception, "updating entity graph for [{0}]", entityName);
                throw;
            }
        }

        /// <summary>
        /// Replaces the registered definition.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReplaceDefinition(IEntityDefinition entityDefinition, IOperatingContext operatingContext)
        {
            // The definition is removed and re-added under the same Id, so the new instance
            // replaces the stored one.
            this.ModelDefinitions.Remove(entityDefinition.Id);
            this.ModelDefinitions.Add(entityDefinition.Id, entityDefinition, operatingContext);
        }

        /// <summary>
        /// Refreshes the entity against its current base entity.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshEntity(IEntityDefinition entityDefinition)
        {
            // An extended entity takes its base through its merge source, so it is only refreshed;
            // its BasedOn is not rebound.
            if (entityDefinition is IExtendedEntityDefinition)
            {
                entityDefinition.Refresh();
                return;
            }

            if (entityDefinition.BasedOn != null)
            {
                // BasedOn may point at a stale clone. It is rebound to the registered instance
                // before Refresh so inherited members come from the current definition.
                entityDefinition.BasedOn = this.FindById(entityDefinition.BasedOn.Id);
                entityDefinition.Refresh();
            }
        }

        /// <summary>
        /// Obtains the version control statuses of the entity and its extensions that have enumeration entries.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>A dictionary of models along with their version control statuses.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private OrderedDictionary<IModelDefinition, VersionControlStatus> ObtainDependentEnumerationEntityVersionControlStatus(IEntityDefinition entityDefinition, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            var versionControlStatuses = new OrderedDictionary<IModelDefinition, VersionControlStatus>();
            versionControlStatuses.Add(entityDefinition, this.GetVersionControlStatus(entityDefinition, projectDefinition));

            // Only extensions that have enumeration entries are included, so an extension without
            // entries never blocks the update.
            foreach (var extension in Current.FindAllExtensions(entityDefinition, operatingContext).Where(extension => extension.HasEnumerationEntries).ToList())
            {
                versionControlStatuses.Add(extension, this.GetVersionControlStatus(extension, projectDefinition));
            }

            return versionControlStatuses;
        }

        /// <summary>
        /// Obtains the version control statuses of the entity graph and process implementations of a process property.
        /// </summary>
        /// <param name="processProperty">The process property.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>A dictionary of components along with their version control statuses.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private OrderedDictionary<IEditableComponent, VersionControlStatus> ObtainProcessPropertyVersionControlStatuses(ProcessEntityDefinitionProperty processProperty, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            return this.ObtainProcessPropertyVersionControlStatuses(processProperty, operatingContext, projectDefinition, false);
        }

        /// <summary>
        /// Obtains the version control statuses of the process implementations of a process property.
        /// </summary>
        /// <param name="processProperty">The process property.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>A dictionary of processes along with their version control statuses.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private OrderedDictionary<IEditableComponent, VersionControlStatus> ObtainProcessImplementationVersionControlStatuses(ProcessEntityDefinitionProperty processProperty, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            var owner = Current.FindById(processProperty.Owner.Id);
            var modelDefinitions = new List<IModelDefinition>();
            var entityGraph = Current.FindEntityGraph(owner, operatingContext).ToList();
            var processDefinitions = new List<IProcessDefinition>();

            foreach (var entity in entityGraph)
            {
                var processImplementation = entity.ProcessProperties.FirstOrDefault(property => property.Name == processProperty.Name && property.IsLocalImplementation);
                if (processImplementation != null)
                {
                    processDefinitions.Add(processImplementation.ProcessDefinition);
                    modelDefinitions.Add(processImplementation.ProcessDefinition);
                }
            }

            var versionControlStatuses = ProjectLocationService.Current.GetVersionControlStatuses(projectDefinition, modelDefinitions);
            var result = new OrderedDictionary<IEditableComponent, VersionControlStatus>();

            foreach (var processDefinition in processDefinitions)
            {
                // The indexer assumes the service returned a status for every process passed in.
                result.Add(processDefinition, versionControlStatuses[processDefinition]);
            }

            return result;
        }

        /// <summary>
        /// Obtains the version control statuses of the entity graph and process implementations of a process property.
        /// </summary>
        /// <param name="processProperty">The process property.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="includeCorrectionProcesses">if set to <c>true</c> includes the correction processes of the matching event.</param>
        /// <returns>A dictionary of components along with their version control statuses.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private OrderedDictionary<IEditableComponent, VersionControlStatus> ObtainProcessPropertyVersionControlStatuses(ProcessEntityDefinitionProperty processProperty, IOperatingContext operatingContext, IProjectDefinition projectDefinition, bool includeCorrectionProcesses)
        {
            var owner = Current.FindById(processProperty.Owner.Id);
            var modelDefinitions = new List<IModelDefinition>();
            EventDefinition eventDefinition = null;
            var entityGraph = Current.FindEntityGraph(owner, operatingContext).ToList();
            modelDefinitions.AddRange(entityGraph);
            var processDefinitions = new List<IProcessDefinition>();

            foreach (var entity in entityGraph)
            {
                var processImplementation = entity.ProcessProperties.FirstOrDefault(property => property.Name == processProperty.Name && property.IsLocalImplementation);
                if (processImplementation != null)
                {
                    processDefinitions.Add(processImplementation.ProcessDefinition);
                    modelDefinitions.Add(processImplementation.ProcessDefinition);
                }
            }

            if (includeCorrectionProcesses)
            {
                if (processProperty.Owner is IEntityDefinition ownerEntity)
                {
                    // The event is matched by its process property, so at most one event's
                    // correction processes are added.
                    eventDefinition = ownerEntity.Events.FirstOrDefault(currentEvent => Equals(currentEvent.ProcessProperty, processProperty));

                    if (eventDefinition != null)
                    {
                        if (eventDefinition.HasReversal)
                        {
                            modelDefinitions.Add(eventDefinition.ReversalProcessDefinition);
                        }

                        if (eventDefinition.HasRedo)
                        {
                            modelDefinitions.Add(eventDefinition.RedoProcessDefinition);
                        }
                    }
                }
            }

            var versionControlStatuses = ProjectLocationService.Current.GetVersionControlStatuses(projectDefinition, modelDefinitions);
            var result = new OrderedDictionary<IEditableComponent, VersionControlStatus>();

            // Entities come first, then processes, then corrections, so callers can rely on the
            // order of the ordered dictionary.
            foreach (var entity in entityGraph)
            {
                result.Add(entity, versionControlStatuses[entity]);
            }

            foreach (var processDefinition in processDefinitions)
            {
                result.Add(processDefinition, versionControlStatuses[processDefinition]);
            }

            if (includeCorrectionProcesses && eventDefinition != null)
            {
                if (eventDefinition.HasReversal)
                {
                    result.Add(eventDefinition.ReversalProcessDefinition, versionControlStatuses[eventDefinition.ReversalProcessDefinition]);
                }

                if (eventDefinition.HasRedo)
                {
                    result.Add(eventDefinition.RedoProcessDefinition, versionControlStatuses[eventDefinition.RedoProcessDefinition]);
                }
            }

            return result;
        }

        /// <summary>
        /// Determines whether all components are available for a destructive change.
        /// </summary>
        /// <param name="versionControlStatuses">The version control statuses.</param>
        /// <returns>
        ///   <c>true</c> if all components are available for a destructive change; otherwise, <c>false</c>.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsEnumerationEntryUpdateAvailable(IDictionary<IEditableComponent, VersionControlStatus> versionControlStatuses)
        {
            // This overload takes IEditableComponent keys and requires availability for a
            // destructive change. It is the one ApplySimpleRedacts uses.
            return versionControlStatuses.All(status => status.Value.IsAvailableForDestructiveChange());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsEnumerationEntryUpdateAvailable(IDictionary<IModelDefinition, VersionControlStatus> versionControlStatuses)
        {
            // This overload takes IModelDefinition keys and only requires plain availability. The
            // enumeration entry paths use it through their ordered dictionary.
            return versionControlStatuses.All(status => status.Value.IsAvailable());
        }

        /// <summary>
        /// Updates the embedded behaviors of process.
        /// </summary>
        /// <param name="behavior">The behavior.</param>
        /// <param name="processDefinitions">The process definitions.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="projectDefinition">The project definition.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateEmbeddedBehaviorsOfProcess(ProcessEntityDefinitionProperty behavior, IEnumerable<IProcessDefinition> processDefinitions, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            var processDefinition = behavior.ProcessDefinition;
            // Only processes listed after this behaviour's process are considered. For example,
            // with [A, B, C] and this process B, only C is examined, and only if its base is B.
            var childrenBehaviors = processDefinitions.SkipWhile(currentProcessDefinition => !Equals(currentProcessDefinition, processDefinition)).Skip(1);
            var baseProcessDefinition = processDefinition.BaseProcessDefinition;

            foreach (var childrenBehavior in childrenBehaviors)
            {
                // Refresh the process definition to point to the right base
                if (Equals(childrenBehavior.BaseProcessDefinition, processDefinition))
                {
                    LibraryDefinitionService.CheckOut(childrenBehavior, projectDefinition);

                    // The unwrapped clone is edited so the checked-out instance is untouched until
                    // SaveModel stores the change.
                    var unwrappedChildrenBehavior = (IProcessDefinition)childrenBehavior.Unwrap().Clone();
                    // The base is resolved through the service by Id so the child points at the
                    // registered instance. RefreshInheritedVariables then pulls that base's
                    // variables.
                    unwrappedChildrenBehavior.BaseProcessDefinition = ProcessDefinitionService.Current.FindById(baseProcessDefinition.Id);
                    unwrappedChildrenBehavior.RefreshInheritedVariables();

                    LibraryDefinitionService.SaveModel(unwrappedChildrenBehavior, operatingContext, projectDefinition);
                }
            }
        }

        /// <summary>
        /// Updates the dependent enumeration entities.
        /// </summary>
        /// <param name="entitiesToCheckOut">The entities to check out.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDependentEnumerationEntities(List<IEntityDefinition> entitiesToCheckOut, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            var filePathCollection = new Dictionary<IEntityDefinition, string>();
            foreach (var entityDefinition in entitiesToCheckOut)
            {
                filePathCollection.Add(entityDefinition, entityDefinition.PersistencePathDetails.GetPersistencePath());
            }

            this.SaveEntityGraph(entitiesToCheckOut, filePathCollection, operatingContext);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ValidationResult ValidateDataValue(DataValue dataValue, EntityDefinitionProperty entityProperty)
        {
            var result = ValidationResult.ValidResult;
            var columnType = this.GetDataValueColumnType(entityProperty);

            var validationResult = ValidationResult.ValidResult;

            switch (columnType)
            {
                // Returning here also skips the required-value check below. Sequence values are
                // never reported as missing.
                case DataValueColumnType.Sequence:
                    {
                        // A Sequence does not need to be validated at design time since it is autogenerated
                        return validationResult;
                    }

                case DataValueColumnType.Decimal:
                case DataValueColumnType.Currency:
                    {
                        // Decimal and Currency share one rule. All rules parse with the current UI
                        // culture, so a value valid under one locale can fail under another.
                        validationResult = (new DecimalValidationRule()).Validate(dataValue.Value, CultureInfo.CurrentCulture);
                        break;
                    }

                case DataValueColumnType.Integer:
                    {
                        validationResult = new IntegerValidationRule().Validate(dataValue.Value, CultureInfo.CurrentCulture);
                        break;
                    }

                case DataValueColumnType.Date:
                    {
                        validationResult = new DateValidationRule().Validate(dataValue.Value, CultureInfo.CurrentCulture);
                        break;
                    }
            }

            if (validationResult.IsValid == false)
            {
                // The rule's message gets the property name appended, for example "Value is not a
                // number for Amount.".
                var errorMessage = validationResult.ErrorContent + " for " + entityProperty.Name + ".";
                result = new ValidationResult(false, errorMessage);
            }

            if (result.IsValid)
            {
                // Sequence properties are excluded from the required check as well, matching the
                // early return above.
                if (!(entityProperty is SimpleEntityDefinitionProperty simpleProperty) || !(simpleProperty.DataType is SequenceTypeDefinition))
                {
                    if (!entityProperty.IsOptional && this.AreEntityValuesEmpty(dataValue))
                    {
                        result = new ValidationResult(false, entityProperty.Name + " is a required value on entity [" + entityProperty.Owner.DisplayName + "].");
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Are Entity Values Empty.
        /// </summary>
        /// <param name="dataValue">The data value.</param>
        /// <returns>true if empty, false otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AreEntityValuesEmpty(DataValue dataValue)
        {
            var returnVal = false;

            if (dataValue.Value == null)
            {
                returnVal = true;
            }
            else
            {
                var idValue = dataValue.Value as Identifier;
                var entityValue = dataValue.Value as List<object>;
                // A value counts as empty when it is null, or when it is neither an Identifier nor
                // a non-empty List<object> and converts to an empty string. For example, "" is
                // empty, and an Identifier is never empty.
                if ((idValue == null) && entityValue.IsNullOrEmpty() && string.IsNullOrEmpty(Convert.ToString(dataValue.Value)))
                {
                    returnVal = true;
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Processes the post deserialization actions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessPostDeserializationActions()
        {
            if (this.entityDefinitionXmlSerializer.PostDeserializationActions.Any())
            {
                var entityDefinitions = this.entityDefinitionXmlSerializer.PostDeserializationActions.Keys.ToList();

                // Since we are iterating in inheritance order, extended entities will be processed last, which is needed since the overrides need to set the override source in the merge entity first.
                var definitions = this.RetrieveEntitiesInInheritanceOrder(entityDefinitions);

                foreach (var definition in definitions)
                {
                    // The indexer assumes every ordered definition still has an action; the order
                    // comes from the same keys.
                    this.entityDefinitionXmlSerializer.PostDeserializationActions[definition]();
                }

                // The actions are cleared after running so the next load does not replay them.
                this.entityDefinitionXmlSerializer.PostDeserializationActions.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectProcessTranslationKeys(IEntityDefinition entityDefinition, ConcurrentBag<string> translationKeys, IOperatingContext operatingContext)
        {
            this.ExtractProcessTranslationKeys(entityDefinition, translationKeys, operatingContext);
        }

        /// <summary>
        /// Initializes the version control status collection.
        /// </summary>
        /// <param name="eventDefinition">The event definition.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns>A dictionary of models along with their version control statuses.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<IEditableComponent, VersionControlStatus> InitializeVersionControlStatusCollection(EventDefinition eventDefinition, IProjectDefinition projectDefinition)
        {
            var versionControlStatusCollection = new List<IModelDefinition>();

            // The owner is resolved to its registered instance so the status lookup and the later
            // save work on the stored definition.
            var owner = Current.FindById(eventDefinition.Owner.Id);

            versionControlStatusCollection.Add(owner);

            if (eventDefinition.HasReversal)
            {
                versionControlStatusCollection.Add(eventDefinition.ReversalProcessDefinition);
            }

            if (eventDefinition.HasRedo)
            {
                versionControlStatusCollection.Add(eventDefinition.RedoProcessDefinition);
            }

            return ProjectLocationService.Current.GetVersionControlStatuses(projectDefinition, versionControlStatusCollection);
        }

        /// <summary>
        /// Clears and removes all missing entities.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveMissingEntityDefinitions()
        {
            // Remove the definitions
            foreach (var missingEntityDefinition in this.missingEntityDefinitions.Values)
            {
                // Placeholders were registered as definitions, so they are removed there too
                // before the cache is cleared.
                this.RemoveDefinition(missingEntityDefinition);
            }

            // Clear the collection
            this.missingEntityDefinitions.Clear();

            // Reset the missing entity modification score
            this.ResetImpactScore();
        }

        /// <summary>
        /// Resets the modification score.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetImpactScore()
        {
            lock (this.missingEntityDefinitionSyncRoot)
            {
                this.missingEntityModificationScore = 0;
            }
        }

        /// <summary>
        /// Called when [project load begin].
        /// </summary>
        /// <param name="eventData">The ProjectLoadBeginEventData.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnProjectLoadBegin(ProjectLoadBeginEventData eventData)
        {
            // Placeholders from the previous project are dropped before a new project loads.
            this.RemoveMissingEntityDefinitions();
        }
        #endregion Methods
    }
}

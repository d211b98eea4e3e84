using System.Collections.Concurrent;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Threading;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Configuration;
using MiriRa.DataTransfer;
using MiriRa.Deployment;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.Events;
using MiriRa.Project;
using MiriRa.QueryService;
using MiriRa.VariableDefinition;
using MiriRa.View;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.Process;

namespace MiriRa.TypeDefinition
{
    /// <summary>
    /// Represents an implementation of <see cref="ITypeDefinitionService"/>
    /// </summary>
    [AutoLoadedService]
    public class TypeDefinitionService : ITypeDefinitionService, IInheritanceService<ITypeDefinition>
    {
        #region Fields

        /// <summary>
        /// Contains a list of type definitions grouped by operating context
        /// </summary>
        private readonly ConcurrentDictionary<IOperatingContext, List<ITypeDefinition>> typeDefinitionsCacheByContext;

        /// <summary>
        /// Contains a list of cached type definitions grouped by their base type
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<ITypeDefinition, IOperatingContext, bool>, List<ITypeDefinition>>
            typeDefinitionsByBaseType;

        /// <summary>
        /// Contains a list of cached type definitions grouped by their base type
        /// </summary>
        private readonly ConcurrentDictionary<Tuple<ITypeDefinition, IOperatingContext>, List<ITypeDefinition>>
            typeDefinitionsGraphByBaseType;

        /// <summary>
        /// Contains an instance of <see cref="ReaderWriterLockSlim"/> to provide thread  safety
        /// </summary>
        private readonly ReaderWriterLockSlim threadLock;

        /// <summary>
        /// The object used for thread synchronization
        /// </summary>
        private readonly object threadSyncRoot;

        /// <summary>
        /// Contains a map of the identifier of type definitions to the type definition instances
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, ITypeDefinition> missingTypeMap;

        /// <summary>
        /// Contains a map of the identifier of type definitions to the type definition instances
        /// </summary>
        private readonly Dictionary<Identifier, ITypeDefinition> registeredTypeMap;

        /// <summary>
        /// Indicates the last time of a type definition change
        /// </summary>
        private long lastUpdateTimestamp;

        // unique ids for missing type defintion
        private int missingTypeCounter;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TypeDefinitionService"/> class
        /// </summary>
        public TypeDefinitionService()
        {
            // Recursion is allowed because the lock helpers may be entered again on a thread that
            // already holds the lock. A non-recursive policy would throw in that case.
            threadLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            threadSyncRoot = new object();

            typeDefinitionsGraphByBaseType =
                new ConcurrentDictionary<Tuple<ITypeDefinition, IOperatingContext>, List<ITypeDefinition>>();
            typeDefinitionsByBaseType =
                new ConcurrentDictionary<Tuple<ITypeDefinition, IOperatingContext, bool>, List<ITypeDefinition>>();
            registeredTypeMap = new Dictionary<Identifier, ITypeDefinition>();

            missingTypeMap = new ConcurrentDictionary<Identifier, ITypeDefinition>();

            this.typeDefinitionsCacheByContext =
                new ConcurrentDictionary<IOperatingContext, List<ITypeDefinition>>();

            // The built-in types are registered before the project events are subscribed. This way
            // the registry is complete before any load handler can run.
            Cache();

            // When a load begins, the missing-type placeholders are discarded. When the load
            // finishes, the built-ins are registered again.
            CompositeEventBase<ProjectLoadBeginEvent, ProjectLoadBeginEventData>.SubscribeUsing(this.OnProjectLoadBegin);
            CompositeEventBase<ProjectLoadedEvent, ProjectLoadedEventData>.SubscribeUsing(this.OnProjectLoaded);
        }

        #endregion

        #region Properties
        /// <summary>
        /// Gets the type definition service instance
        /// </summary>
        /// <value>
        /// The <see cref="ITypeDefinitionService"/>.
        /// </value>
        public static ITypeDefinitionService Current
        {
            [System.Diagnostics.DebuggerStepThrough]
            get => ServiceFactory.Current.GetSingleton<ITypeDefinitionService>();
        }

        public long LastUpdateTimestamp
        {
            get
            {
                return this.lastUpdateTimestamp;
            }

            // Every register and unregister sets this value. Setting it clears all three derived
            // caches, so the next lookup rebuilds from registeredTypeMap. Any new cache derived
            // from the registry must also be cleared here, or it will serve stale types.
            set
            {
                this.lastUpdateTimestamp = value;

                this.typeDefinitionsByBaseType.Clear();
                this.typeDefinitionsGraphByBaseType.Clear();
                this.typeDefinitionsCacheByContext.Clear();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Create a missing type with the specified identifier
        /// </summary>
        /// <param name="missingTypeId">
        /// The identifier of the type to declare missing.
        /// </param>
        /// <returns>
        /// A missing <see cref="ITypeDefinition"/> with the given identifier
        /// </returns>
        public ITypeDefinition CreateMissingType(Identifier missingTypeId)
        {
            // Lookups here cannot find a type by a wrapper Id, so the placeholder is created for
            // the wrapped type. Every failure is logged and then rethrown unchanged.
            try
            {
                Identifier id = missingTypeId;

                // The identifier is a compound whose first element is a StringIdentifier, meaning
                // a wrapper name such as "List" or "Nullable". In that case the placeholder is
                // made for the wrapped type in the second element. For example, a missing List of
                // X becomes a missing X.
                if (missingTypeId is CompoundIdentifier && ((CompoundIdentifier)missingTypeId).Identifiers.First() is StringIdentifier)
                {
                    id = ((CompoundIdentifier)missingTypeId).Identifiers[1];
                }

                // An Id that is already registered, or that can be built as a List or Nullable of
                // a registered type, gets no placeholder.
                ITypeDefinition definition = this.FindById(id);

                if (definition == null)
                {
                    // GetOrAdd returns the existing placeholder for an Id already marked missing,
                    // so repeated calls share one instance and one generated name.
                    definition = this.missingTypeMap.GetOrAdd(id,
                        missingId =>
                        {
                            // Placeholder names are MissingType0, MissingType1 and so on. The
                            // counter starts again at zero when a project load begins.
                            var result = new MissingTypeDefinition(this.GenerateUniqueTypeName(), missingId);

                            // The placeholder is also registered, so FindById and the context
                            // caches return it like any other type until the next project load
                            // removes it.
                            this.RegisterType(result);

                            return result;
                        });
                }

                return definition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "creating missing type definition with ID [{0}]", missingTypeId);
                throw;
            }
        }

        /// <summary>
        /// Find the type definition with the given identifier
        /// </summary>
        /// <param name="identifier">
        /// The identifier for the type to find.
        /// </param>
        /// <returns>
        /// Returns an instance of <see cref="ITypeDefinition"/> that has the given identifier, or null if not found
        /// </returns>
        public ITypeDefinition FindById(Identifier identifier)
        {
            try
            {
                // The map is read under the read lock. Compound Ids that are not registered are
                // then built on the fly, outside the lock.
                ITypeDefinition typeDefinition = null;

                var found = false;

                this.threadLock.LockedRead(() =>
                    {
                        found = this.registeredTypeMap.TryGetValue(identifier, out typeDefinition);
                    });

                if (!found)
                {
                    // A compound Id that is not registered yields a new wrapper instance on each
                    // call, and that instance is never added to the map. A registered compound Id
                    // returns the stored instance.
                    if (identifier is CompoundIdentifier compoundTypeId)
                    {
                        typeDefinition = CreateCompoundTypeDefinition(compoundTypeId);
                    }
                }

                return typeDefinition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding type definition with ID [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        /// Find the type definition with the given name
        /// </summary>
        /// <param name="name">
        /// The identifier to find.
        /// </param>
        /// <param name="operatingContext"><see cref="IOperatingContext"/> instance</param>
        /// <returns>
        /// Returns an instance of <see cref="ITypeDefinition"/> that has the given name, or null if not found
        /// </returns>
        public ITypeDefinition FindByName(string name, IOperatingContext operatingContext)
        {
            try
            {
                // The first type in context whose Name matches is taken. When several registered
                // types share a name, which one wins depends on the order of the cached list.
                var typeDefinition = this.RetrieveCachedTypeDefinitions(operatingContext)
                                                                .FirstOrDefault(type => Equals(type.Name, name));

                // For entities, the most derived entity with this name replaces the type that was
                // found. A model that extends an entity therefore resolves to the extension.
                if (typeDefinition != null && typeDefinition.IsEntity())
                {
                    var mostDerivedEntity = EntityDefinitionService.Current.FindMostDerivedEntity(name, operatingContext);
                    return FindById(mostDerivedEntity.Id);
                }

                return typeDefinition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding type definition with name [{0}]", name);
                throw;
            }
        }

        /// <summary>
        /// Finds the most extended version of the given type definition
        /// </summary>
        /// <param name="typeDefinition">The type definition to look up</param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <returns>Returns the most extended version of the type definition or null if not found</returns>
        public ITypeDefinition FindMostExtendedVersion(ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                if (typeDefinition == null)
                {
                    return null;
                }

                // Only types backed by an entity definition have extended versions. Every other
                // type is returned as it was given.
                var entity = EntityDefinitionService.Current.FindById(typeDefinition.Id);

                if (entity != null)
                {
                    return this.FindById(EntityDefinitionService.Current.FindMostExtendedVersion(entity, operatingContext).Id);
                }

                return typeDefinition;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding most extended version of type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the most extended version of the given identifier
        /// </summary>
        /// <param name="identifier">The identifier to look up</param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <returns>Returns the most extended version of the identifier or null if not found</returns>
        public ITypeDefinition FindMostExtendedVersion(Identifier identifier, IOperatingContext operatingContext)
        {
            try
            {
                var type = this.FindById(identifier);
                return this.FindMostExtendedVersion(type, operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding most extended version of type [{0}]", identifier);
                throw;
            }
        }

        /// <summary>
        /// Find the direct descendants of <paramref name="baseType"/>.
        /// </summary>
        /// <param name="baseType">
        /// The base type.
        /// </param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <returns>
        /// The direct descendants of the given type
        /// </returns>
        public IEnumerable<ITypeDefinition> FindDirectDescendants(ITypeDefinition baseType, IOperatingContext operatingContext)
        {
            try
            {
                return this.FindDirectDescendants(baseType, operatingContext, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding direct descendants of type [{0}]", baseType);
                throw;
            }
        }

        /// <summary>
        /// Find the descendants of <paramref name="baseType"/>.
        /// </summary>
        /// <param name="baseType">
        /// The base type.
        /// </param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <returns>
        /// The descendants of the given type.
        /// </returns>
        public IEnumerable<ITypeDefinition> FindDescendants(ITypeDefinition baseType, IOperatingContext operatingContext)
        {
            try
            {
                return this.FindDescendants(baseType, operatingContext, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding descendants of type [{0}]", baseType);
                throw;
            }
        }

        /// <summary>
        /// Find the descendants of <paramref name="baseType"/>. <paramref name="inclusive"/> indicates
        /// whether <paramref name="baseType"/> should be included in the result.
        /// </summary>
        /// <param name="baseType">
        /// The base type.
        /// </param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <param name="inclusive">
        /// Indicates whether the resulting list should include the base type.
        /// </param>
        /// <returns>
        /// The descendants of the given type.
        /// </returns>
        public IEnumerable<ITypeDefinition> FindDescendants(ITypeDefinition baseType, IOperatingContext operatingContext, bool inclusive)
        {
            try
            {
                List<ITypeDefinition> result;

                // The cache key is the base type, the context and the inclusive flag, so each
                // flag value keeps its own cached result.
                var cacheKey = new Tuple<ITypeDefinition, IOperatingContext, bool>(baseType, operatingContext, inclusive);

                if (!this.typeDefinitionsByBaseType.TryGetValue(cacheKey, out result))
                {
                    result = new List<ITypeDefinition>();

                    if (inclusive)
                    {
                        result.Add(baseType);
                    }

                    // The recursion goes through the non-inclusive overload, so each level adds a
                    // child and then that child's own subtree. For example, with A → B → C,
                    // FindDescendants(A) returns [B, C]. Each subtree is cached under its own key
                    // as it is computed.
                    foreach (var currentBaseType in this.FindDirectDescendants(baseType, operatingContext))
                    {
                        result.Add(currentBaseType);
                        result.AddRange(this.FindDescendants(currentBaseType, operatingContext));
                    }

                    // TryAdd keeps whichever list was stored first when two threads compute the
                    // same key concurrently. Both lists have the same content.
                    this.typeDefinitionsByBaseType.TryAdd(cacheKey, result);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding descendants of type [{0}]", baseType);
                throw;
            }
        }

        /// <summary>
        /// Find the direct descendants of <paramref name="baseType"/>. <paramref name="inclusive"/> indicates
        /// whether each direct descendant should included in the results.
        /// </summary>
        /// <param name="baseType">
        /// The base type.
        /// </param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <param name="inclusive">
        /// Indicates whether the each item of the result should include the base type.
        /// </param>
        /// <returns>
        /// The descendants of the given type.
        /// </returns>
        public IEnumerable<ITypeDefinition> FindDirectDescendants(ITypeDefinition baseType, IOperatingContext operatingContext, bool inclusive)
        {
            try
            {
                List<ITypeDefinition> descendantTypes = new List<ITypeDefinition>();

                // The base type is widened to itself plus all of its entity extensions in this
                // context. A type whose base is any extension of baseType therefore also counts as
                // a direct descendant.
                var currentBaseTypes = this.RetrieveTypeAndInheritanceTypes(baseType, operatingContext, true).ToList();

                foreach (var currentType in this.RetrieveCachedTypeDefinitions(operatingContext))
                {
                    // With inclusive set, the base type and its extensions are themselves part of
                    // the result.
                    if (inclusive && currentBaseTypes.Any(currentBaseType => currentType.Id == currentBaseType.Id))
                    {
                        descendantTypes.Add(currentType);
                    }

                    // A type can match both tests when it is an extension and also derives from
                    // one. It is then added twice.
                    if (currentType.BaseTypeDefinition != null && currentBaseTypes.Any(currentBaseType => currentType.BaseTypeDefinition.Id == currentBaseType.Id))
                    {
                        descendantTypes.Add(currentType);
                    }
                }

                return descendantTypes;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding direct descendants of type [{0}]", baseType);
                throw;
            }
        }

        /// <summary>
        /// Finds the type definitions meeting the given criteria
        /// </summary>
        /// <param name="predicate">The predicate to apply</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>A list of type definitions</returns>
        public IEnumerable<ITypeDefinition> FindTypeDefinitions(Func<ITypeDefinition, bool> predicate, IOperatingContext operatingContext)
        {
            try
            {
                return this.RetrieveCachedTypeDefinitions(operatingContext).Where(predicate);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding type definitions meeting the given criteria");
                throw;
            }
        }

        /// <summary>
        /// Finds all the types definitions that derive from the given type definition
        /// </summary>
        /// <typeparam name="TTypeDefinition">The target type definition</typeparam>
        /// <param name="operatingContext">The operating context</param>
        /// <param name="includeQueryServices">The flag used to query service inclusion</param>
        /// <returns>A list of queryable type definitions</returns>
        public IEnumerable<ITypeDefinition> FindQueryableTypeDefinitions<TTypeDefinition>(IOperatingContext operatingContext,
            bool includeQueryServices = false)
        {
            try
            {
                return this.FindTypeDefinitions(operatingContext)
                    .Where(type => type.Classification.HasAnyFlag(includeQueryServices
                        ? new Enum[] { TypeDefinitionClassification.Entity, TypeDefinitionClassification.QueryService }
                        : new Enum[] { TypeDefinitionClassification.Entity }));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding queryable types");
                throw;
            }
        }

        /// <summary>
        /// Retrieves all the data types that can be declared in modeling for the given context.
        /// </summary>
        /// <param name="operatingContext">
        /// The operating context.
        /// </param>
        /// <returns>
        /// A list of declarable data types.
        /// </returns>
        public IEnumerable<ITypeDefinition> RetrieveDeclarableDataTypes(IOperatingContext operatingContext)
        {
            try
            {
                return this.RetrieveCachedTypeDefinitions(operatingContext).Where(type => type.IsDeclarable);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving all declarable data types");
                throw;
            }
        }

        /// <summary>
        /// Retrieves all the enumeration data types that can be used in modeling.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns>A list of enumeration types.</returns>
        public IEnumerable<ITypeDefinition> RetrieveEnumTypes(IOperatingContext operatingContext)
        {
            try
            {
                return this.RetrieveCachedTypeDefinitions(operatingContext).Where(type => type.Classification.HasFlag(TypeDefinitionClassification.Enum));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving all enumeration types");
                throw;
            }
        }

        /// <summary>
        /// Unregisters the collection of model definitions as external types
        /// </summary>
        /// <param name="modelDefinitions">The collection of model definitions</param>
        public void UnRegisterModelTypes(IEnumerable<IModelDefinition> modelDefinitions)
        {
            try
            {
                foreach (var modelDefinition in modelDefinitions)
                {
                    this.UnregisterFromExternalType(modelDefinition.Id);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "unregistering type corresponding to models");
                throw;
            }
        }

        /// <summary>
        /// Unregisters the type definition
        /// </summary>
        /// <param name="typeDefinition">The type definition</param>
        public void UnregisterType(ITypeDefinition typeDefinition)
        {
            try
            {
                this.threadLock.LockedWrite(() =>

                {
                    this.registeredTypeMap.Remove(typeDefinition.Id);
                });

                // As in RegisterType, setting the timestamp clears the derived caches. Removing an
                // Id that is not present still clears them.
                this.LastUpdateTimestamp = DateTime.Now.Ticks;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "unregistering type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Registers the collection of model definitions as external types.
        /// </summary>
        /// <param name="modelDefinitions">The collection of model definitions</param>
        /// <param name="operatingContext">The operating context used to create the external types</param>
        public void RegisterModelTypes(IEnumerable<IModelDefinition> modelDefinitions, IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinition in modelDefinitions)
                {
                    this.RegisterModelType(modelDefinition, operatingContext);
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "registering models as types");
                throw;
            }
        }

        /// <summary>
        /// Registers the type.
        /// </summary>
        /// <param name="typeDefinition">The type definition</param>
        public void RegisterType(ITypeDefinition typeDefinition)
        {
            try
            {
                // The Guard receives IsClone together with the message about cloned types. Keep
                // this call as it stands unless Guard.State is checked.
                Guard.State(typeDefinition.IsClone, "Cannot register a cloned type.");

                // Unregistering first makes registration a replace. Registering a type whose Id is
                // already present swaps the entry instead of failing, which is what lets
                // OnProjectLoaded call Cache a second time.
                this.UnregisterType(typeDefinition);

                // The previous step removed the Id, so this check throws only if another thread
                // added the same Id between the two lock sections.
                var registered = this.threadLock.LockedRead(() => this.registeredTypeMap.ContainsKey(typeDefinition.Id));

                if (registered)
                {
                    throw new InvalidOperationException($"Cannot register type, {typeDefinition.Name}. Type already registered.");
                }

                // The type is frozen before it becomes visible in the map. No reader ever sees a
                // registered type that can still change.
                typeDefinition.IsImmutable = true;

                this.threadLock.LockedWrite(() => this.registeredTypeMap.Add(typeDefinition.Id, typeDefinition));

                // Bumping the timestamp clears the per-context and descendant caches, so the new
                // type appears in the next lookup.
                this.LastUpdateTimestamp = DateTime.Now.Ticks;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "registering type [{0}]", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Registers the model definition as a type
        /// </summary>
        /// <param name="modelDefinition">The model definition</param>
        /// <param name="operatingContext">The operating context</param>
        public void RegisterModelType(IModelDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // A model that yields no adapter is skipped, and anything registered earlier for
                // it is kept.
                var typeDefinition = modelDefinition.CreateTypeDefinitionAdapter(operatingContext);

                if (typeDefinition != null)
                {
                    // Every earlier registration derived from this model is removed first,
                    // including compound keys that contain its Id. A re-registered model therefore
                    // leaves no stale wrappers or dynamic types behind.
                    this.UnregisterFromExternalType(modelDefinition);

                    this.RegisterType(typeDefinition);

                    // The companion types are registered after the main type, each under its own
                    // Id. UnregisterFromExternalType removes only those whose key is this model's
                    // Id or contains it.
                    if (typeDefinition is EntityTypeDefinitionAdapter entity)
                    {
                        var complexWrapper = entity.CreateEnumWrapper();

                        if (complexWrapper != null)
                        {
                            this.RegisterType(complexWrapper);
                        }
                    }
                    else if (typeDefinition is ViewElementContainerTypeDefinitionAdapter viewElementContainer)
                    {
                        foreach (var dynamicType in viewElementContainer.DynamicTypes)
                        {
                            this.RegisterType(dynamicType);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "registering type corresponding to model [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// Returns the descendant graph of a certain type.
        /// </summary>
        /// <param name="baseType">
        /// The base type.
        /// </param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <returns>
        /// The descendant graph
        /// </returns>
        public IEnumerable<ITypeDefinition> FindDescendantGraph(ITypeDefinition baseType, IOperatingContext operatingContext)
        {
            try
            {
                List<ITypeDefinition> result;

                var cacheKey = new Tuple<ITypeDefinition, IOperatingContext>(baseType, operatingContext);

                if (!this.typeDefinitionsGraphByBaseType.TryGetValue(cacheKey, out result))
                {
                    result = new List<ITypeDefinition>();

                    // Entity types take their graph from the entity service. Every other type uses
                    // the inheritance walk below, with the base type itself included.
                    var entityDefinition = EntityDefinitionService.Current.FindById(baseType.Id);

                    if (entityDefinition != null)
                    {
                        var entityDescendants =
                           EntityDefinitionService.Current.FindEntityGraph(entityDefinition,
                                                                           operatingContext);

                        foreach (var entityDescendant in entityDescendants)
                        {
                            // Entity descendants are mapped back to registered types by Id. An
                            // entity with no registered adapter adds null to the list.
                            result.Add(FindById(entityDescendant.Id));
                        }
                    }
                    else
                    {
                        // A non-entity type that the context excludes gets an empty graph, and
                        // that empty graph is cached.
                        if (operatingContext.CanInclude(baseType))
                        {
                            result.AddRange(this.FindDescendants(baseType, operatingContext, true));
                        }
                    }

                    // The result is cached until the next registry change clears
                    // typeDefinitionsGraphByBaseType.
                    typeDefinitionsGraphByBaseType.TryAdd(cacheKey, result);
                }

                return result;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding descendant graph for type [{0}]", baseType);
                throw;
            }
        }

        /// <summary>
        /// Determines whether data is allowed to flow between the source data type and destination data type.
        /// </summary>
        /// <param name="destinationType">
        /// The destination type.
        /// </param>
        /// <param name="sourceType">
        /// The source type.
        /// </param>
        /// <param name="operatingContext">
        /// The operating context.
        /// </param>
        /// <param name="processClassificationType">
        /// The process classification type.
        /// </param>
        /// <returns>
        /// A flag indicating whether data is allowed to flow between the source data type and destination data type
        /// </returns>
        public bool AreDataTypesCompatible(ITypeDefinition destinationType, ITypeDefinition sourceType, IOperatingContext operatingContext, ProcessClassificationType processClassificationType)
        {
            try
            {
                return this.AreDataTypesCompatible(destinationType, sourceType, operatingContext, processClassificationType, out _);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether type [{0}] is compatible with type [{1}]", sourceType, destinationType);
                throw;
            }
        }

        /// <summary>
        /// Determines whether data is allowed to flow between the source data type and destination data type.
        /// </summary>
        /// <param name="destinationType">
        /// The destination type.
        /// </param>
        /// <param name="sourceType">
        /// The source type.
        /// </param>
        /// <param name="operatingContext">
        /// The operating context.
        /// </param>
        /// <param name="processClassificationType">
        /// The process classification type.
        /// </param>
        /// <param name="isCastingRequired">
        /// Determines whether casting is required (Typically between a simple and complex property)
        /// </param>
        /// <returns>
        /// A flag indicating whether data is allowed to flow between the source data type and destination data type
        /// </returns>
        public bool AreDataTypesCompatible(
            ITypeDefinition destinationType,
            ITypeDefinition sourceType,
            IOperatingContext operatingContext,
            ProcessClassificationType processClassificationType,
            out bool isCastingRequired)
        {
            try
            {
                // The rules below are tried in a fixed order and the first match decides. Any path
                // that returns true without setting the flag means no cast is needed.
                isCastingRequired = false;

                if (destinationType == null || sourceType == null)
                {
                    return false;
                }

                // The invalid type is never compatible, not even with itself. This check must stay
                // ahead of the equality test, or two invalid types would match.
                if (destinationType.Id == new InvalidTypeDefinition().Id || sourceType.Id == new InvalidTypeDefinition().Id)
                {
                    return false;
                }

                // An Empty value can flow into Text, SecuredText, nullable wrappers, entities,
                // query services and view elements. This runs before any unwrapping, so it
                // compares the declared types.
                if (this.IsEmpty(sourceType, operatingContext) && this.CanAcceptEmpty(destinationType))
                {
                    return true;
                }

                // These rules apply only when the process is a view, view element or view element
                // pack. In those processes Text accepts any source.
                if (processClassificationType.HasAnyFlag(ProcessClassificationType.View, ProcessClassificationType.ViewElement, ProcessClassificationType.ViewElementPack))
                {
                    if (destinationType.Equals(new TextTypeDefinition()))
                    {
                        return true;
                    }

                    if (destinationType.IsViewElement() && sourceType.IsViewElement())
                    {
                        var sourceDefinition = getViewElementDefinition(sourceType);
                        var destinationDefinition = getViewElementDefinition(destinationType);

                        // Two view element types match when they resolve to the same view element
                        // definition, for example a dynamic wrapper and its plain type. A cast is
                        // then required.
                        if (destinationDefinition != null && sourceDefinition != null && destinationDefinition.Equals(sourceDefinition))
                        {
                            isCastingRequired = true;
                            return true;
                        }
                    }

                    if (destinationType.IsViewElementPack() && sourceType.IsViewElementPack())
                    {
                        var sourceDefinition = getViewElementPackDefinition(sourceType);
                        var destinationDefinition = getViewElementPackDefinition(destinationType);

                        if (sourceDefinition != null && destinationDefinition != null)
                        {
                            // View element packs match when they are equal or when either one
                            // derives from the other. No cast is flagged.
                            return this.doesViewPackFitIntoAnother(sourceDefinition, destinationDefinition, operatingContext);
                        }
                    }

                    // In view processes, a type backed by a view definition can be assigned to the
                    // type named "Page".
                    if (sourceType.ModelDefinition is ViewDefinition && destinationType.Name == "Page")
                    {
                        return true;
                    }
                }

                // One nullable layer is removed from each side before the equality test, so a
                // Nullable Integer equals an Integer.
                if (destinationType.IsNullableWrapper())
                {
                    // Unwrap the nullable for destination.
                    destinationType = destinationType.InnerTypeDefinition;
                }

                if (sourceType.IsNullableWrapper())
                {
                    // Unwrap the nullable for source.
                    sourceType = sourceType.InnerTypeDefinition;
                }

                if (destinationType.Equals(sourceType))
                {
                    return true;
                }

                // Strip the nullable wrapper from the destination and source
                var destination = destinationType.Unwrap();
                var source = sourceType.Unwrap();

                // A list and a non-list never mix, in either direction.
                if ((destination.IsList() && !source.IsList()) || (!destination.IsList() && source.IsList()))
                {
                    return false;
                }

                // A plain Integer can be assigned to an entity type, matched by the source's
                // friendly name.
                if (!destination.IsList() && !source.IsList() && destination.Classification.HasFlag(TypeDefinitionClassification.Entity) && source.FriendlyName == "Integer")
                {
                    // Can drop entity id into integer
                    return true;
                }

                // The comparison moves to the inner types, so two lists compare by their item
                // types. The rules below then apply to List of X against List of Y exactly as to X
                // against Y.
                destination = destination.InnerTypeDefinition.Unwrap();
                source = source.InnerTypeDefinition.Unwrap();

                if (destination is IComplexTypeDefinition declaredComplex && source is IComplexTypeDefinition sourceComplex)
                {
                    // When the destination derives from the source, the value is narrowed, so a
                    // cast is flagged. When the source derives from the destination, it fits as it
                    // is.
                    if (declaredComplex.DerivesFrom(sourceComplex, operatingContext))
                    {
                        isCastingRequired = true;
                        return true;
                    }

                    if (sourceComplex.DerivesFrom(declaredComplex, operatingContext))
                    {
                        return true;
                    }

                    // can drop enumeration entries from any enumeration
                    if (declaredComplex.ModelDefinition is IEnumerationEntityDefinition && sourceComplex.ModelDefinition is IEnumerationEntityDefinition
                        && declaredComplex.Name == sourceComplex.Name)
                    {
                        return true;
                    }
                }

                // Integer can be widened to Decimal, but Decimal cannot be narrowed to Integer.
                if (destination is DecimalTypeDefinition && source is IntegerTypeDefinition)
                {
                    return true;
                }

                // Currency converts both ways with Decimal and with Integer.
                if ((destination is CurrencyTypeDefinition && (source is DecimalTypeDefinition || source is IntegerTypeDefinition))
                    || (source is CurrencyTypeDefinition && (destination is DecimalTypeDefinition || destination is IntegerTypeDefinition)))
                {
                    return true;
                }

                // Text converts both ways with SecuredText, the enumeration indicator, view
                // enumeration entries and image resource entries.
                if ((destination is TextTypeDefinition && (source is SecuredTextTypeDefinition)) || (source is TextTypeDefinition && (destination is SecuredTextTypeDefinition)))
                {
                    return true;
                }

                if ((destination is TextTypeDefinition && (source is EnumerationIndicatorTypeDefinition)) || (source is TextTypeDefinition && destination is EnumerationIndicatorTypeDefinition))
                {
                    return true;
                }

                if ((destination is TextTypeDefinition && (source is ViewEnumerationEntryTypeDefinition)) || (source is TextTypeDefinition && (destination is ViewEnumerationEntryTypeDefinition)))
                {
                    return true;
                }

                if ((destination is TextTypeDefinition && (source is ImageResourceEnumEntryTypeDefinition)) || (source is TextTypeDefinition && destination is ImageResourceEnumEntryTypeDefinition))
                {
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether type [{0}] is compatible with type [{1}]", sourceType, destinationType);
                throw;
            }
        }

        /// <summary>
        /// Determines whether is the Identity data type
        /// </summary>
        /// <param name="variableDataType">The data type that is checked</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>A flag indicating whether data type is an Identity data type</returns>
        /// <exception cref="ApplicationException">Identity settings not found in the project definition</exception>
        public bool IsIdentityDataType(ITypeDefinition variableDataType, IOperatingContext operatingContext)
        {
            try
            {
                // The identity type is the project's identity token model. The variable is the
                // destination, so a type that derives from the identity model is accepted with a
                // cast.
                var identityDataTypeDefinition = this.FindById(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId);
                return this.AreDataTypesCompatible(variableDataType, identityDataTypeDefinition, operatingContext, ProcessClassificationType.Entity | ProcessClassificationType.DataTransfer);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determining whether type [{0}] is compatible with type [{1}]", variableDataType,
                    ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId.Value);
                throw;
            }
        }

        /// <summary>
        /// Returns the enumeration entries for the currency.
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>The currency enumeration entries</returns>
        public EnumerationEntryCollection GetCurrencyDefinitionEnumerationEntries(IOperatingContext operatingContext)
        {
            try
            {
                EnumerationEntryCollection entries = null;

                // This returns null when the entity is missing, is not an enumeration, or has no
                // entries.
                var currencyDefinition = EntityDefinitionService.Current.FindMostDerivedEntity("CurrencyDefinition", operatingContext);
                if (currencyDefinition != null)
                {
                    if (currencyDefinition is EnumerationEntityDefinition enumerationEntityDefinition
                        && enumerationEntityDefinition.EnumerationEntries.IsNotEmpty())
                    {
                        entries = enumerationEntityDefinition.EnumerationEntries;
                    }
                }
                return entries;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding currency definition enumeration entries");
                throw;
            }
        }

        /// <summary>
        /// Return the identifier of the default currency, as defined in the deployment, with a fall back to the Global Settings file.
        /// </summary>
        /// <returns>An identifier as defined in CurrencyDefinition or null if InvariantCurrencyIdentifier is not defined in Settings file</returns>
        public Identifier GetDefaultCurrencyCodeId()
        {
            try
            {
                Identifier enumId = null;
                string code = null;

                // The default deployment environment takes precedence. Settings are used only when
                // it is absent or has an empty code.
                var defaultEnv = DeploymentEnvironmentService.Current.RetrieveDefaultEnvironment();
                if(defaultEnv != null)
                {
                    code = defaultEnv.CurrencyCode;
                }

                if (string.IsNullOrEmpty(code))
                {
                    code = Settings.Current.DefaultCurrencyCode;
                }

                if (EntityDefinitionService.Current.FindByName("CurrencyDefinition") is IEnumerationEntityDefinition currencyDefinition)
                {
                    // The code column is the first simple property typed as an enumeration
                    // indicator. If there is none, null is returned.
                    var codeElement = (currencyDefinition as IPropertiesProviderModelDefinition).Properties.SimpleProperties.FirstOrDefault(p => p.DataType is EnumerationIndicatorTypeDefinition);
                    if (codeElement != null)
                    {
                        // Find the entry that matches the code
                        var codeField = codeElement.Name;
                        if (codeField != null)
                        {
                            // The entry whose code column equals the code exactly is chosen, and
                            // the comparison is case-sensitive. With no match the result is null.
                            var dataEntry = currencyDefinition.EnumerationEntries.FirstOrDefault(item => item.DataValues[codeField] == code);

                            if (dataEntry != null)
                            {
                                enumId = dataEntry.Id;
                            }
                        }
                    }
                }

                return enumId;
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "getting the default currency");
                throw;
            }
        }

        /// <summary>
        /// Checks whether the given type is the empty datatype
        /// </summary>
        /// <param name="typeDefinition">The type to check</param>
        /// <param name="operatingContext">The operating context</param>
        /// <returns><c>true</c> is the type to check is the Empty enumeration type else <c>false</c></returns>
        public bool IsEmpty(ITypeDefinition typeDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // FindByName is scoped to the context, so "EmptyEnum" must be registered and
                // visible in that context.
                return typeDefinition.Equals(this.FindByName("EmptyEnum", operatingContext));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking whether type [{0}] is empty.", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Checks whether this type can accept the empty datatype
        /// </summary>
        /// <param name="typeDefinition">The type to check</param>
        /// <returns><c>true</c> if the type to check can accept an empty datatype else <c>false</c></returns>
        public bool CanAcceptEmpty(ITypeDefinition typeDefinition)
        {
            try
            {
                // Text and SecuredText are recognised by name, because they carry none of the
                // classification flags checked below.
                if (typeDefinition.Name == "Text" || typeDefinition.Name == "SecuredText")
                {
                    return true;
                }

                return typeDefinition.Classification.HasAnyFlag(new Enum[]
                {
                    TypeDefinitionClassification.NullableWrapper,
                    TypeDefinitionClassification.Entity,
                    TypeDefinitionClassification.QueryService,
                    TypeDefinitionClassification.ViewElement
                });
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking whether type [{0}] can accept empty.", typeDefinition);
                throw;
            }
        }

        /// <summary>
        /// Returns all the type definitions that cane be declared in a project
        /// </summary>
        /// <param name="operatingContext">The operating context</param>
        /// <returns>A list of type definitions</returns>
        public IEnumerable<ITypeDefinition> FindTypeDefinitions(IOperatingContext operatingContext)
        {
            try
            {
                return this.RetrieveCachedTypeDefinitions(operatingContext);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding type definitions");
                throw;
            }
        }

        /// <summary>
        /// Checks whether given view pack definition can fit into the other.
        /// </summary>
        /// <param name="first">View element pack that might be fitted into the <paramref name="other"/>.</param>
        /// <param name="other">View element pack in which might be fitted <paramref name="first"/>.</param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <returns><c>true</c> if given view pack definition can fit into the other, otherwise <c>false</c>.</returns>
        private bool doesViewPackFitIntoAnother(IViewElementPackDefinition first, IViewElementPackDefinition other, IOperatingContext operatingContext)
        {
            if (first.Equals(other))
            {
                return true;
            }

            // Fitting works in both directions: either pack may be the base of the other.
            return first.DerivesFrom(other, operatingContext) || other.DerivesFrom(first, operatingContext);
        }

        private IViewElementDefinition getViewElementDefinition(ITypeDefinition typeDefinition)
        {
            // Dynamic view element types wrap a complex type whose source is a diagram node. The
            // definition is read from that node rather than from ModelDefinition.
            if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.Dynamic))
            {
                var complex = (ComplexTypeDefinition)typeDefinition.InnerTypeDefinition;
                if (complex != null)
                {
                    if (complex.Source is ViewElementDiagramNode diagram)
                    {
                        return diagram.ViewElement;
                    }
                }
            }

            return typeDefinition.ModelDefinition as IViewElementDefinition;
        }

        private IViewElementPackDefinition getViewElementPackDefinition(ITypeDefinition typeDefinition)
        {
            // HasFlag with a combined value requires both ViewElementPack and Dynamic to be set. A
            // type that has only one of them falls through to ModelDefinition.
            if (typeDefinition.Classification.HasFlag(TypeDefinitionClassification.ViewElementPack | TypeDefinitionClassification.Dynamic))
            {
                var complex = (ComplexTypeDefinition)typeDefinition.InnerTypeDefinition;
                if (complex != null)
                {
                    if (complex.Source is ViewElementPackDiagramNode diagram)
                    {
                        return diagram.ElementPackDefinition;
                    }
                }
            }

            return typeDefinition.ModelDefinition as IViewElementPackDefinition;
        }

        private void UnregisterFromExternalType(IModelDefinition modelDefinition)
        {
            this.UnregisterFromExternalType(modelDefinition.Id);
        }

        /// <summary>
        /// Retrieves all the types that derive from the given identifier. <paramref name="operatingContext"/>
        /// is used to further filer out a collection of types that may not apply in a different context.
        /// <paramref name="inclusive"/> if used to indicate whether the given identifier should be
        /// included in the collection (if indicated that it can be declared in modeling).
        /// </summary>
        /// <param name="identifier">
        /// The identifier.
        /// </param>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <param name="inclusive">
        /// The flag that indicates whether the given identifier should be included in the collection.
        /// </param>
        /// <returns>
        /// A collection of types that match the given criteria.
        /// </returns>
        private IEnumerable<ITypeDefinition> RetrieveTypeAndInheritanceTypes(ITypeDefinition identifier, IOperatingContext operatingContext, bool inclusive = false)
        {
            // A null type yields null rather than an empty list. FindDirectDescendants passes the
            // result to ToList, which throws on null.
            if (identifier == null)
            {
                return null;
            }

            List<ITypeDefinition> typeDescendantNodes = new List<ITypeDefinition>();

            var entityDefinition = EntityDefinitionService.Current.FindById(identifier.Id);

            if (entityDefinition != null)
            {
                // For entities, the list holds the extensions in this context, including the
                // entity itself when inclusive is set. Each is mapped to its registered type by
                // Id.
                var entityDescendants = EntityDefinitionService.Current.FindAllExtensions(entityDefinition, operatingContext, inclusive);
                typeDescendantNodes.AddRange(entityDescendants.Select(entityDescendant => this.FindById(entityDescendant.Id)));
            }
            else
            {
                // A type that is not an entity is its own only member.
                typeDescendantNodes.Add(identifier);
            }

            return typeDescendantNodes;
        }

        /// <summary>
        /// Unregisters the types corresponding to the given identifier
        /// </summary>
        /// <param name="identifier">The identifier of the type that is to be unregistered</param>
        private void UnregisterFromExternalType(Identifier identifier)
        {
            this.threadLock.LockedWrite(() =>
            {
                // This removes the plain entry for the Id and every compound key that contains it,
                // for example a registered List or Nullable of this model's type.
                this.registeredTypeMap.RemoveWhere(entry =>
                {
                    if (entry.Key is CompoundIdentifier compoundKey)
                    {
                        return compoundKey.ContainsIdentifier(identifier);
                    }

                    return entry.Key == identifier;
                });
            });

            // The entry was removed under the write lock just above. It is found again only if
            // another thread registered the same Id in between, and that case throws.
            var containsIdentifier = this.threadLock.LockedRead(() => this.registeredTypeMap.ContainsKey(identifier));

            if (containsIdentifier)
            {
                throw new InvalidOperationException();
            }

            // The timestamp is bumped even when nothing matched, so the caches are cleared on
            // every call.
            this.LastUpdateTimestamp = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Gets all the cached registered type definitions
        /// </summary>
        /// <param name="operatingContext">The context that needs to check for it.</param>
        /// <returns>
        /// All the registered types.
        /// </returns>
        private IList<ITypeDefinition> RetrieveCachedTypeDefinitions(IOperatingContext operatingContext)
        {
            // The cache is keyed per operating context and filled lazily from the registry. The
            // Count check skips the dictionary lookup while the cache is empty, for example right
            // after LastUpdateTimestamp was set.
            if (this.typeDefinitionsCacheByContext.Count == 0 || !this.typeDefinitionsCacheByContext.TryGetValue(operatingContext, out var typeDefinitions))
            {
                // This is double-checked locking. The lock stops two threads from building the
                // same context's list at once. The second TryGetValue inside the lock picks up a
                // list that another thread built while this one was waiting.
                lock (this.typeDefinitionsCacheByContext)
                {
                    // This caps the cache at 100 contexts. When a 101st context arrives, every
                    // cached list is dropped, not just the oldest, and the lists are rebuilt on
                    // demand.
                    if (this.typeDefinitionsCacheByContext.Count > 100)
                    {
                        this.typeDefinitionsCacheByContext.Clear();
                    }

                    if (!this.typeDefinitionsCacheByContext.TryGetValue(operatingContext, out typeDefinitions))
                    {
                        // The snapshot is taken under the read lock, and ToList materialises it
                        // there. Callers enumerate a private copy, so a later register or
                        // unregister does not disturb an enumeration already in progress.
                        typeDefinitions = this.threadLock.LockedRead(() => this.registeredTypeMap.Values.InContext(operatingContext).ToList());

                        this.typeDefinitionsCacheByContext[operatingContext] = typeDefinitions;
                    }
                }
            }
            return typeDefinitions;
        }

        /// <summary>
        /// Creates a complex type definition with support for native types.
        /// </summary>
        /// <param name="typeIdentifer">The type identifier.</param>
        /// <returns>
        /// The <see cref="ITypeDefinition"/>.
        /// </returns>
        private ITypeDefinition CreateCompoundTypeDefinition(CompoundIdentifier typeIdentifer)
        {
            ITypeDefinition typeDefinition = null;

            // Only compound Ids of the form wrapper name plus inner Id are handled. The first
            // element is the wrapper name and the second is the inner type's Id.
            if (typeIdentifer.Identifiers.First() is StringIdentifier)
            {
                var typeName = typeIdentifer.Identifiers[1];
                ITypeDefinition dataType = null;

                // Only one level is resolved. The inner Id must itself be registered, so a List of
                // a Nullable whose Nullable is not registered returns null.
                if (this.threadLock.LockedRead(() => this.registeredTypeMap.TryGetValue(typeName, out dataType)))
                {
                    var wrapperName = typeIdentifer.Identifiers.First();

                    // A wrapper name other than "List" or "Nullable" returns null, even when the
                    // inner type exists.
                    if (wrapperName.Value == "List")
                    {
                        typeDefinition = new ListTypeDefinition(dataType);
                    }
                    else if (wrapperName.Value == "Nullable")
                    {
                        // The cast throws if the inner type does not implement
                        // INullableTypeWrappable.
                        typeDefinition = new NullableTypeDefinition((INullableTypeWrappable)dataType);
                    }
                }
            }

            return typeDefinition;
        }

        /// <summary>
        /// Caches the predefined type definitions
        /// </summary>
        private void Cache()
        {
            // Order matters for this method. The built-in types are registered before the function
            // libraries that refer to them by name. On a second call, each registration replaces
            // the earlier one.
            RegisterType(new CurrencyTypeDefinition());
            RegisterType(new DateTypeDefinition());
            RegisterType(new DecimalTypeDefinition());
            RegisterType(new IntegerTypeDefinition());
            RegisterType(new SequenceTypeDefinition());
            RegisterType(new TestTypeDefinition("Test"));
            RegisterType(new TextTypeDefinition());
            RegisterType(new FileTypeDefinition());
            RegisterType(new EnumerationIndicatorTypeDefinition());
            RegisterType(new SecuredTextTypeDefinition());
            RegisterType(new EventRegistrationTypeDefinition());
            RegisterType(new EventDetailTypeDefinition());
            RegisterMathEnumType();
            RegisterDateEnumType();
            RegisterCalendarEnumType();
            RegisterListEnumType();
            RegisterTextEnumType();
            RegisterIntegerEnumType();
            RegisterEmptyEnumType();
            RegisterSubTypeTextConverterEnumType();
            RegisterRandomEnumType();
            RegisterEncryptionEnumType();
            RegisterType(new UiParameterTypeDefinition());
            RegisterType(new ViewEnumerationTypeDefinition());
            RegisterType(new TranslationKeyEnumTypeDefinition());
            RegisterType(new ImageResourceEnumTypeDefinition());
            RegisterType(new ValidationResultTypeDefinition());
            RegisterType(new ValidationCheckTypeDefinition());
            // The invalid type is registered so that lookups by its Id resolve.
            // AreDataTypesCompatible still rejects it.
            RegisterType(new InvalidTypeDefinition());
            this.RegisterEntityEnumType();
            RegisterAppSettingsEnumType();
            RegisterType(new ValidationResultEnumTypeDefinition());
            RegisterType(new LoopEnumTypeDefinition());
        }

        /// <summary>
        /// Registers the encryption enum
        /// </summary>
        private void RegisterEncryptionEnumType()
        {
            // Every function library below is an enum type with a fixed StringIdentifier and
            // IsDeclarable set to false. It can be called in expressions but never used to declare
            // a variable.
            var encryptionEnum = new EnumTypeDefinition(
                "EncryptionEnum",
                "Encryption",
                NamespaceInfo.Global,
                new StringIdentifier("$EncryptionEnum$"),
                false)
                                 { IsDeclarable = false };

            encryptionEnum.AddMethod("Encode", new TextTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                });

            encryptionEnum.AddMethod("Decode", new TextTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                });

            encryptionEnum.AddMethod("EncodeIdentity", new TextTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                });

            // The return type of DecodeIdentity is computed per call, because it depends on the
            // current project's identity model.
            encryptionEnum.AddDynamicTypeMethod("DecodeIdentity",
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                },
                this.DecodeIdentityMethodType);

            this.RegisterType(encryptionEnum);
        }

        /// <summary>
        /// Gets the data type returned when decoding an identity
        /// </summary>
        /// <param name="args">The passed in expressions</param>
        /// <returns>The identity data type of the current project</returns>
        private ITypeDefinition DecodeIdentityMethodType(IEnumerable<IExpression> args)
        {
            // A lazy reference resolves the identity model by Id when it is used. It does not
            // capture the type that exists at the moment it is registered.
            return new LazyComplexTypeDefinition(ProjectDefinition.Current.IdentityTokenSetting.ModelDefinitionId);
        }

        /// <summary>
        /// Registers the AppSettingsEnum data type in the service
        /// </summary>
        private void RegisterAppSettingsEnumType()
        {
            var appSettingEnum = new EnumTypeDefinition(
                "AppSettingsEnum",
                "AppSetting",
                NamespaceInfo.Global,
                new StringIdentifier("$AppSettingsEnum$"),
                false)
                               { IsDeclarable = false };

            appSettingEnum.AddMethod("RetrieveText", new TextTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Setting", new TextTypeDefinition())
                });

            appSettingEnum.AddMethod("RetrieveInteger", new IntegerTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Setting", new TextTypeDefinition())
                });

            appSettingEnum.AddMethod("RetrieveDecimal", new DecimalTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Setting", new TextTypeDefinition())
                });

            appSettingEnum.AddMethod("RetrieveDate", new DateTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Setting", new TextTypeDefinition())
                });

            // The Yes/No question type comes from the settings and is resolved lazily, because the
            // model behind it may not be loaded when the built-ins are registered.
            appSettingEnum.AddMethod("RetrieveYesNoQuestion", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Setting", new TextTypeDefinition())
                });

            this.RegisterType(appSettingEnum);
        }

        /// <summary>
        /// Registers the EntityEnum data type in the service
        /// </summary>
        private void RegisterEntityEnumType()
        {
            var entityEnum = new EnumTypeDefinition(
            "EntityEnum",
            "Entity",
            NamespaceInfo.Global,
            new StringIdentifier("$EntityEnum$"),
            false)
            { IsDeclarable = false };

            // The return types of these methods depend on the arguments. Copy and CopyList return
            // the first argument's type unchanged.
            entityEnum.AddDynamicTypeMethod("GetPropertyChanges", GetPropertyChanges);
            entityEnum.AddDynamicTypeMethod("Copy", EntityHelperMethod);
            entityEnum.AddDynamicTypeMethod("CopyList", EntityHelperMethod);

            RegisterType(entityEnum);
        }

        private ITypeDefinition EntityHelperMethod(IEnumerable<IExpression> arg)
        {
            // This throws on an empty argument list. Callers must supply at least one argument.
            return arg.First().DataType;
        }

        /// <summary>
        /// Registers the list enum
        /// </summary>
        private void RegisterListEnumType()
        {
            EnumTypeDefinition listEnum = new EnumTypeDefinition(
                "ListEnum",
                "List",
                NamespaceInfo.Global,
                new StringIdentifier("$ListEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            // Sum and Distinct take a list and the name of a member. Their return type is derived
            // from that member.
            listEnum.AddDynamicTypeMethod("Sum", this.SumListMethodType);
            listEnum.AddDynamicTypeMethod("Distinct", this.DistinctListMethodType);

            // Exists declares both of its arguments as Text, whatever the real list item type is.
            listEnum.AddMethod(
                "Exists",
                new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier),
                new List<IArgumentDefinition>
                {
                        new ArgumentDefinition("List", new TextTypeDefinition()),
                        new ArgumentDefinition("Item", new TextTypeDefinition())
                });

            this.RegisterType(listEnum);
        }

        /// <summary>
        /// Calculates a type definition for the given input.
        /// </summary>
        /// <param name="args">
        /// The arguments for the function.
        /// </param>
        /// <returns>
        /// The <see cref="ITypeDefinition"/>.
        /// </returns>
        private ITypeDefinition DistinctListMethodType(IEnumerable<IExpression> args)
        {
            var sumListMethodDefinition = this.SumListMethodType(args);

            // An invalid result is passed through unchanged. Any other result is wrapped, so
            // Distinct over a member of type Integer returns a List of Integer.
            return sumListMethodDefinition is InvalidTypeDefinition
                ? (ITypeDefinition)sumListMethodDefinition
                : new ListTypeDefinition(sumListMethodDefinition);
        }

        /// <summary>
        /// Gets the data type of the sum list method
        /// </summary>
        /// <param name="args">The passed in expressions</param>
        /// <returns>The data type of the first argument to the method</returns>
        private ITypeDefinition SumListMethodType(IEnumerable<IExpression> args)
        {
            var argsArray = args as IExpression[] ?? args.ToArray();
            // Exactly two arguments are required: the list and the member expression. Any other
            // count returns the invalid type.
            if (argsArray.Length == 2)
            {
                var variableDefinition = argsArray[0].DataType as ListTypeDefinition;
                var memberElement = argsArray[1];
                if (variableDefinition != null && memberElement != null)
                {
                    // The member expression's string form is used as the property name to look up.
                    string propertyName = Convert.ToString(memberElement);
                    IBasicVariableDefinition definition = null;
                    // Only entity, query service and data transfer item types are searched. Any
                    // other item type returns the invalid type.
                    if (variableDefinition.ListItemTypeDefinition is EntityTypeDefinitionAdapter entityTypeDefinition)
                    {
                        definition = ((VariableDefinitionCollection)entityTypeDefinition.Variables).Searcher.FindMember(propertyName);
                    }
                    else if (variableDefinition.ListItemTypeDefinition is QueryServiceTypeDefinitionAdapter queryServiceTypeDefinition)
                    {
                        definition = ((VariableDefinitionCollection)queryServiceTypeDefinition.Variables).Searcher.FindMember(propertyName);
                    }
                    else if (variableDefinition.ListItemTypeDefinition is DataTransferTypeDefinitionAdapter dataTransferTypeDefinition)
                    {
                        definition = ((VariableDefinitionCollection)dataTransferTypeDefinition.Variables).Searcher.FindMember(propertyName);
                    }
                    if (definition != null)
                    {
                        // A sum over a Currency member is typed as Decimal. Every other member
                        // type returns its inner type.
                        if (definition.DataType.InnerTypeDefinition is CurrencyTypeDefinition)
                        {
                            // Can't do this until currency is fully supported
                            return new DecimalTypeDefinition();
                        }
                        return definition.DataType.InnerTypeDefinition;
                    }
                }
            }

            return new InvalidTypeDefinition();
        }

        /// <summary>
        /// Registers the date enumeration
        /// </summary>
        private void RegisterDateEnumType()
        {
            EnumTypeDefinition dateEnum = new EnumTypeDefinition(
                "DateEnum",
                "Date",
                NamespaceInfo.Global,
                new StringIdentifier("$DateEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            dateEnum.AddReadOnlyMember("Today", new DateTypeDefinition());
            dateEnum.AddReadOnlyMember("SystemDate", new DateTypeDefinition());
            dateEnum.AddReadOnlyMember("Now", new DateTypeDefinition());

            dateEnum.AddMethod("Day", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("Month", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("Year", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("YearsBetween", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("StartDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("EndDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("DayOfWeek", new TextTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("CurrentDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("DaysBetween", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("WeeksBetween", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("MonthsBetween", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("HoursBetween", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("MinutesBetween", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("MinimumOf", new DateTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("MaximumOf", new DateTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("NumberOfDaysInYear", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Year", new IntegerTypeDefinition())
                                   });

            dateEnum.AddMethod("NumberOfDaysInMonth", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Year", new IntegerTypeDefinition()),
                                       new ArgumentDefinition("Month", new IntegerTypeDefinition())
                                   });

            dateEnum.AddMethod("DifferenceInDays", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("StartDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("EndDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("DifferenceInMonths", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("DifferenceInYears", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            this.RegisterType(dateEnum);
        }

        /// <summary>
        /// Registers the calendar enumeration
        /// </summary>
        private void RegisterCalendarEnumType()
        {
            // This library repeats the three Difference methods of DateEnum under the name
            // Calendar.
            EnumTypeDefinition dateEnum = new EnumTypeDefinition(
                "CalendarEnum",
                "Calendar",
                NamespaceInfo.Global,
                new StringIdentifier("$CalendarEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            dateEnum.AddMethod("DifferenceInDays", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("StartDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("EndDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("DifferenceInMonths", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            dateEnum.AddMethod("DifferenceInYears", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstDate", new DateTypeDefinition()),
                                       new ArgumentDefinition("SecondDate", new DateTypeDefinition())
                                   });

            this.RegisterType(dateEnum);
        }

        /// <summary>
        /// Registers the Math enumeration
        /// </summary>
        private void RegisterMathEnumType()
        {
            EnumTypeDefinition decimalEnum = new EnumTypeDefinition(
                "DecimalEnum",
                "Decimal",
                NamespaceInfo.Global,
                new StringIdentifier("$DecimalEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            decimalEnum.AddMethod("MinimumOf", new DecimalTypeDefinition(),
                                  new List<IArgumentDefinition>
                                      {
                                          new ArgumentDefinition("FirstValue", new DecimalTypeDefinition()),
                                          new ArgumentDefinition("SecondValue", new DecimalTypeDefinition())
                                      });

            decimalEnum.AddMethod("MaximumOf", new DecimalTypeDefinition(),
                                  new List<IArgumentDefinition>
                                      {
                                          new ArgumentDefinition("FirstValue", new DecimalTypeDefinition()),
                                          new ArgumentDefinition("SecondValue", new DecimalTypeDefinition())
                                      });

            decimalEnum.AddMethod("Round", new DecimalTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new DecimalTypeDefinition()),
                    new ArgumentDefinition("DecimalPlaces", new IntegerTypeDefinition())
                });

            decimalEnum.AddMethod("AbsoluteValueOf", new DecimalTypeDefinition(),
                               new List<IArgumentDefinition>()
                                   {
                                       new ArgumentDefinition("Value", new DecimalTypeDefinition())
                                   });

            decimalEnum.AddMethod("PowerOf", new DecimalTypeDefinition(),
                               new List<IArgumentDefinition>()
                                   {
                                       new ArgumentDefinition("Value", new DecimalTypeDefinition()),
                                       new ArgumentDefinition("Exponent", new IntegerTypeDefinition())
                                   });

            // ModulusOf takes decimals but returns Integer.
            decimalEnum.AddMethod("ModulusOf", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>()
                                   {
                                       new ArgumentDefinition("LeftValue", new DecimalTypeDefinition()),
                                       new ArgumentDefinition("RightValue", new DecimalTypeDefinition())
                                   });

            decimalEnum.AddMethod("Ceiling", new DecimalTypeDefinition(), new List<IArgumentDefinition>()
                                   {
                                       new ArgumentDefinition("Value", new DecimalTypeDefinition())
                                    });

            decimalEnum.AddMethod("Floor", new DecimalTypeDefinition(), new List<IArgumentDefinition>()
                                   {
                                       new ArgumentDefinition("Value", new DecimalTypeDefinition())
                                    });

            decimalEnum.AddMethod("NaturalLog", new DecimalTypeDefinition(), new List<IArgumentDefinition>()
                                   {
                                       new ArgumentDefinition("Value", new DecimalTypeDefinition())
                                    });

            decimalEnum.AddMethod("Truncate", new DecimalTypeDefinition(), new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new DecimalTypeDefinition())
                                   });

            this.RegisterType(decimalEnum);
        }

        /// <summary>
        /// Registers the sub type argument text converter type
        /// </summary>
        private void RegisterSubTypeTextConverterEnumType()
        {
            EnumTypeDefinition convertEnum = new EnumTypeDefinition(
                "ConvertEnum",
                "Convert",
                NamespaceInfo.Global,
                new StringIdentifier("$ConvertEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            convertEnum.AddMethod("ToText", new TextTypeDefinition(),
                                  new List<IArgumentDefinition>
                                      {
                                          new ArgumentDefinition("Value", new TextTypeDefinition())
                                      });

            convertEnum.AddMethod("ToInteger", new IntegerTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                });

            convertEnum.AddMethod("ToDate", new DateTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                });

            convertEnum.AddMethod("ToDecimal", new DecimalTypeDefinition(),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                });

            convertEnum.AddMethod("ToBase64Text", new TextTypeDefinition(),
                new List<IArgumentDefinition>
                    {
                        new ArgumentDefinition("Value", new TextTypeDefinition())
                    });

            this.RegisterType(convertEnum);
        }

        /// <summary>
        /// Registers the text enum
        /// </summary>
        private void RegisterTextEnumType()
        {
            EnumTypeDefinition textEnum = new EnumTypeDefinition(
                "TextEnum",
                "Text",
                NamespaceInfo.Global,
                new StringIdentifier("$TextEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            // These methods are registered without an argument list, so their arguments are not
            // declared here.
            textEnum.AddMethod("Concatenate", new TextTypeDefinition());

            textEnum.AddMethod("Left", new TextTypeDefinition());

            textEnum.AddMethod("Right", new TextTypeDefinition());

            textEnum.AddMethod("PassesLuhnCheck", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier));

            textEnum.AddMethod("GetEnumDescription", new TextTypeDefinition());
            textEnum.AddMethod("GetEnumProperty", new TextTypeDefinition());
            textEnum.AddMethod("ConvertToYesNoQuestion", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier),
                new List<IArgumentDefinition>
                {
                    new ArgumentDefinition("Value", new TextTypeDefinition())
                });
            textEnum.AddMethod("GenerateUniqueIdentifier", new TextTypeDefinition());

            RegisterTextEnumStringFunctions(textEnum);

            this.RegisterType(textEnum);
        }

        /// <summary>
        /// Registers the text string functions in the text enum
        /// </summary>
        /// <param name="textEnum">The text enum</param>
        private void RegisterTextEnumStringFunctions(EnumTypeDefinition textEnum)
        {
            textEnum.AddMethod("Replace", new TextTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new TextTypeDefinition()),
                                       new ArgumentDefinition("Pattern", new TextTypeDefinition()),
                                       new ArgumentDefinition("Replacement", new TextTypeDefinition())
                                   });

            textEnum.AddMethod("Split", new ListTypeDefinition(new TextTypeDefinition()),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new TextTypeDefinition())
                                   });

            textEnum.AddMethod("Trim", new TextTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new TextTypeDefinition())
                                   });

            textEnum.AddMethod("Contains", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstValue", new TextTypeDefinition()),
                                       new ArgumentDefinition("SecondValue",
                                                              new TextTypeDefinition())
                                   });

            textEnum.AddMethod("EndsWith", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstValue", new TextTypeDefinition()),
                                       new ArgumentDefinition("SecondValue", new TextTypeDefinition())
                                   });

            textEnum.AddMethod("StartsWith", new LazyComplexTypeDefinition(Settings.Current.YesNoQuestionIdentifier),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstValue", new TextTypeDefinition()),
                                       new ArgumentDefinition("SecondValue", new TextTypeDefinition())
                                   });

            textEnum.AddMethod("IndexOf", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("FirstValue", new TextTypeDefinition()),
                                       new ArgumentDefinition("SecondValue",
                                                              new TextTypeDefinition())
                                   });

            textEnum.AddMethod("SubText", new TextTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new TextTypeDefinition()),
                                       new ArgumentDefinition("FirstInteger", new IntegerTypeDefinition()),
                                       new ArgumentDefinition("SecondInteger", new IntegerTypeDefinition())
                                   });

            textEnum.AddMethod("ToLowercase", new TextTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new TextTypeDefinition())
                                   });

            textEnum.AddMethod("ToUppercase", new TextTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new TextTypeDefinition())
                                   });

            textEnum.AddMethod("Length", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>
                                   {
                                       new ArgumentDefinition("Value", new TextTypeDefinition())
                                   });
        }

        /// <summary>
        /// Registers the empty enum
        /// </summary>
        private void RegisterEmptyEnumType()
        {
            EnumTypeDefinition emptyEnum = new EnumTypeDefinition(
                "EmptyEnum",
                "Empty",
                NamespaceInfo.Global,
                new StringIdentifier("$EmptyEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            this.RegisterType(emptyEnum);
        }

        /// <summary>
        /// Registers the Integer enum
        /// </summary>
        private void RegisterIntegerEnumType()
        {
            EnumTypeDefinition intEnum = new EnumTypeDefinition(
                "IntegerEnum",
                "Integer",
                NamespaceInfo.Global,
                new StringIdentifier("$IntegerEnum$"),
                isUserDefined: false) { IsDeclarable = false };

            intEnum.AddMethod("AbsoluteValueOf", new IntegerTypeDefinition(),
                               new List<IArgumentDefinition>()
                                   {
                                       new ArgumentDefinition("Value", new IntegerTypeDefinition())
                                   });

            this.RegisterType(intEnum);
        }

        /// <summary>
        /// Registers the random enum
        /// </summary>
        private void RegisterRandomEnumType()
        {
            EnumTypeDefinition randomEnum = new EnumTypeDefinition(
                "RandomEnum",
                "Random",
                NamespaceInfo.Global,
                new StringIdentifier("$RandomEnum$"),
                false) { IsDeclarable = false };

            randomEnum.AddMethod("Text", new TextTypeDefinition(), new List<IArgumentDefinition>()
                                {
                                    new ArgumentDefinition("Value", new TextTypeDefinition())
                                });

            randomEnum.AddMethod("Integer", new IntegerTypeDefinition(), new List<IArgumentDefinition>()
                                {
                                    new ArgumentDefinition("Value", new TextTypeDefinition())
                                });

            this.RegisterType(randomEnum);
        }

        /// <summary>
        /// Gets a unique name to be used for a missing type
        /// </summary>
        /// <returns>A string</returns>
        private string GenerateUniqueTypeName()
        {
            lock (this.threadSyncRoot)
            {
                // The lock makes the read and the increment of the counter one step, so concurrent
                // callers never receive the same name.
                return string.Format("{0}{1}", "MissingType", this.missingTypeCounter++);
            }
        }

        /// <summary>
        /// Resets the unique type name to be used for a missing type
        /// </summary>
        private void ResetUniqueTypeNameCount()
        {
            lock (this.threadSyncRoot)
            {
                this.missingTypeCounter = 0;
            }
        }

        /// <summary>
        /// Checks the missing type definitions to see whether they can now be negated
        /// </summary>
        private void CheckMissingTypeDefinitions()
        {
            // Every placeholder is removed from the registry at the start of a load. Types still
            // missing after the load are created again on demand with fresh names.
            foreach (var missingType in this.missingTypeMap.Values)
            {
                this.UnregisterType(missingType);
            }

            // The counter is reset and the map cleared only after the unregistering loop has
            // finished. Clearing first would leave the placeholders registered with nothing left
            // to track them.
            this.ResetUniqueTypeNameCount();
            this.missingTypeMap.Clear();
        }

        /// <summary>
        /// Method executed when a project load has begun
        /// </summary>
        /// <param name="args">The event data</param>
        private void OnProjectLoadBegin(ProjectLoadBeginEventData args)
        {
            this.CheckMissingTypeDefinitions();
        }

        /// <summary>
        /// Method executed when a project has been loaded
        /// </summary>
        /// <param name="args">The event data</param>
        private void OnProjectLoaded(ProjectLoadedEventData args)
        {
            this.Cache();
        }

        private ITypeDefinition GetPropertyChanges(IEnumerable<IExpression> arg)
        {
            // The detail type is resolved in the current project's context. When it is absent, the
            // method returns null instead of a list type.
            var definition = FindByName("PropertyChangeDetail", ProjectDefinition.Current.Context);
            return definition == null ? null : new ListTypeDefinition(definition);
        }

        #endregion
    }
}

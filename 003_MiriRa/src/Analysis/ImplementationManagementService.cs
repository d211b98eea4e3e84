/*
 * Creates, repairs, finds and removes implementation-library extensions of metamodel entities and
 * view element packs, answers lookups for the implementation version of a type, entity or process,
 * and computes project metrics. For entities, GenerateExtensions filters the project's ordered
 * entities to the required ones. It then tracks each into a per-call gathering bag, either as an
 * existing extension or as a newly built one, repairs BasedOn links and retargets property types.
 * Finally it persists new extensions and writes back existing ones only when modified. The steps
 * must run in that order, because each later step reads the dictionaries that tracking fills. Each
 * public method logs any exception with a description of the work and rethrows it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.ExternalService;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.QueryService;
using MiriRa.Translation;
using MiriRa.TypeDefinition;
using MiriRa.Utility;
using MiriRa.View;
using MiriRa.WebService;

namespace MiriRa.Analysis
{
    /// <summary>
    /// Provides funtionality for managing implementation.
    /// </summary>
    [SingletonAttribute]
    public class ImplementationManagementService : IImplementationManagementService
    {
        #region Class Properties

        /// <summary>
        /// Gets the current instance.
        /// </summary>
        /// <value>The current.</value>
        public static IImplementationManagementService Current
        {
            // The instance is resolved from ServiceFactory on every read; nothing is cached in
            // this class.
            get { return ServiceFactory.Current.GetSingleton<IImplementationManagementService>(); }
        }

        #endregion

        /// <summary>
        /// Gets the most derived descendants.
        /// </summary>
        /// <param name="dependencies">The dependencies.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns></returns>
        public IEnumerable<IEntityDefinition> GetMostDerivedDescendants(IEnumerable<IEntityDefinition> dependencies, IOperatingContext operatingContext)
        {
            try
            {
                // Result order follows the input order; an empty input yields an empty list.
                var mostDerviedDescendants = new List<IEntityDefinition>();
                // The input is materialized once because the same list is both iterated and handed
                // to DetermineIsDescendent as the search set for every entity; a lazy sequence
                // would be re-enumerated each time.
                var entities = dependencies.ToList();
                foreach (var entity in entities)
                {
                    // An entity is dropped when any entity in the input is one of its extensions
                    // or one of its descendants carrying the same name. Example: input [Customer,
                    // Customer'] where Customer' is a same-named descendant of Customer gives
                    // [Customer'].
                    if (DetermineIsDescendent(operatingContext, entity, entities))
                    {
                        continue;
                    }

                    mostDerviedDescendants.Add(entity);
                }

                return mostDerviedDescendants;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting most derived descendants for the specified entities");
                // A bare throw rethrows the original exception with its stack trace intact after
                // it has been logged.
                throw;
            }
        }

        /// <summary>
        /// Generates the extensions.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="requiredDependencies">The required dependencies.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns></returns>
        public List<IEntityDefinition> GenerateExtensions(IProjectDefinition projectDefinition, IEnumerable<IEntityDefinition> requiredDependencies, IOperatingContext operatingContext)
        {
            try
            {
                Guard.State(projectDefinition.ProjectType != ProjectType.Implementation, "Extensions can only be generated in implementation projects");

                // The ordering returned here is kept for the rest of the method. Later steps
                // iterate these lists, so their processing order follows it.
                var orderedEntities = EntityDependencyEvaluationService.Current.RetrieveEntitiesInInheritanceOrder(projectDefinition.Libraries, GlobalContext.Current);
                // The Join keeps the outer order of orderedEntities and keeps only entities also
                // present in requiredDependencies. Example: ordered [Base, Child, Other] with
                // required [Child, Base] gives [Base, Child]. A required entity missing from the
                // ordered list is dropped. A required entity listed twice yields two rows, and the
                // tracking step's Dictionary.Add then throws ArgumentException on the repeated
                // key.
                var requiredEntities = orderedEntities.Join(requiredDependencies, orderedEntity => orderedEntity, currentEntity => currentEntity, (orderedEntity, currentEntity) => orderedEntity).ToList();
                var implementationLibrary = projectDefinition.ImplementationLibrary;

                // Nothing is persisted by tracking. It only fills the bag with matched extensions,
                // cloned when immutable, and with newly constructed ones.
                var needProcessing = TrackEntitiesThatCanPossiblyHaveExtensionChanges(requiredEntities, implementationLibrary);
                // Runs after tracking because it resolves ancestors through the bag. A base's
                // extension that exists only in NewEntityDefinitions can be found only once
                // tracking has added it.
                RepairBasedOn(requiredEntities, implementationLibrary, needProcessing);
                // Rewrites property types to reference implementation versions, including new
                // extensions held only in the bag. It also adds cloned implementation-library
                // entities from the ordered list that were not yet tracked.
                UpdateExtensionCustomIdAndCustomTypeReferences(requiredEntities, orderedEntities, implementationLibrary, needProcessing);

                var modifiedEntities = new List<IEntityDefinition>();
                // New extensions are always reported, logged with no previous version, persisted,
                // and then enabled for version control tracking in that order.
                foreach (var existingEntity in needProcessing.NewEntityDefinitions.Values)
                {
                    modifiedEntities.Add(existingEntity);
                    ChangeHistoryService.Current.LogChange(null, existingEntity, operatingContext);

                    EntityDefinitionService.Current.Persist(existingEntity);
                    LibraryDefinitionService.Current.EnableVersionControlTracking(existingEntity, projectDefinition);
                }

                // Existing or queued definitions are written only when the entity service reports
                // them modified; unchanged ones produce no log entry or write.
                foreach (var extendedEntityDefinition in needProcessing.ExistingEntityDefinitions.Values)
                {
                    if (!EntityDefinitionService.Current.IsEntityModified(extendedEntityDefinition))
                    {
                        continue;
                    }

                    // The stored definition is fetched by id because the tracked object may be a
                    // clone. The change log compares stored against tracked, and the stored
                    // instance is the one updated and persisted.
                    var existingEntityDefinition = EntityDefinitionService.Current.FindById(extendedEntityDefinition.Id);
                    modifiedEntities.Add(extendedEntityDefinition);
                    ChangeHistoryService.Current.LogChange(existingEntityDefinition, extendedEntityDefinition, operatingContext);

                    // The order is log, copy changes into the stored instance, check out, persist.
                    // The change history therefore records the state before UpdateFrom alters it.
                    existingEntityDefinition.UpdateFrom(extendedEntityDefinition, operatingContext);
                    LibraryDefinitionService.Current.CheckOut(existingEntityDefinition, projectDefinition);

                    EntityDefinitionService.Current.Persist(existingEntityDefinition);
                }

                // New extensions come first in the result, followed by modified existing ones.
                return modifiedEntities;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "generating extensions in project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Generates the extensions.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="elementPacks">The element packs.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns></returns>
        public List<IViewElementPackDefinition> GenerateExtensions(IProjectDefinition projectDefinition, IEnumerable<IViewElementPackDefinition> elementPacks, IOperatingContext operatingContext)
        {
            try
            {
                Guard.State(projectDefinition.ProjectType != ProjectType.Implementation, "Extensions can only be generated in implementation projects");

                var implementationLibrary = projectDefinition.ImplementationLibrary;

                // Existing pack extensions are matched by name. Packs without one get a new
                // extension from the metamodel pack's own CreateExtension.
                var needProcessing = TrackViewElementPacksThatCanPossiblyHaveExtensionChanges(implementationLibrary, elementPacks);

                var modifiedElementPacks = new List<IViewElementPackDefinition>();
                // Every new pack extension is reported, logged with no previous version, persisted
                // and put under version control tracking.
                foreach (var extendedViewElementPackDefinition in needProcessing.NewViewElementPackDefinitions.Values)
                {
                    modifiedElementPacks.Add(extendedViewElementPackDefinition);
                    // The cast fixes which LogChange overload receives the null previous version.
                    ChangeHistoryService.Current.LogChange((IViewElementPackDefinition)null, extendedViewElementPackDefinition, operatingContext);

                    ViewElementPackDefinitionService.Current.Persist(extendedViewElementPackDefinition);
                    LibraryDefinitionService.Current.EnableVersionControlTracking(extendedViewElementPackDefinition, projectDefinition);
                }

                foreach (var extendedViewElementPackDefinition in needProcessing.ExistingViewElementPackDefinitions.Values)
                {
                    // Packs the pack service does not report as modified are skipped entirely.
                    if (!ViewElementPackDefinitionService.Current.IsViewElementPackModified(extendedViewElementPackDefinition))
                    {
                        continue;
                    }

                    var existingViewElementPackDefinition = ViewElementPackDefinitionService.Current.FindById(extendedViewElementPackDefinition.Id);

                    // A pack whose stored definition cannot be found by id is neither reported nor
                    // persisted.
                    if (existingViewElementPackDefinition == null)
                    {
                        continue;
                    }

                    modifiedElementPacks.Add(extendedViewElementPackDefinition);
                    // The change is logged under GlobalContext.Current, while UpdateFrom below
                    // receives the caller's operatingContext.
                    ChangeHistoryService.Current.LogChange(existingViewElementPackDefinition, extendedViewElementPackDefinition, GlobalContext.Current);

                    // As with entities, the stored instance is logged first, then updated from the
                    // tracked copy, checked out and persisted.
                    existingViewElementPackDefinition.UpdateFrom(extendedViewElementPackDefinition, operatingContext);
                    LibraryDefinitionService.Current.CheckOut(existingViewElementPackDefinition, projectDefinition);

                    ViewElementPackDefinitionService.Current.Persist(existingViewElementPackDefinition);
                }

                // New pack extensions precede modified existing ones in the result.
                return modifiedElementPacks;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "generating extensions in project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Removals the extensions.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="entityDefinitions">The entity definitions.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        public void RemoveExtensions(ILibraryDefinition implementationLibrary, IEnumerable<IEntityDefinition> entityDefinitions, IProjectDefinition projectDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // All entity extensions of the library are loaded once; each input definition is
                // matched against this list.
                var extendedDefinitions = implementationLibrary.EntityDefinitions.OfType<IExtendedEntityDefinition>().ToList();
                var metamodelDefinitions = entityDefinitions.ToList();
                foreach (var metamodelDefinition in metamodelDefinitions)
                {
                    // An input that already is an extension is deleted itself. Otherwise the first
                    // library extension whose MergedFrom equals the input is chosen; if several
                    // match, only that first one is removed.
                    var extension = metamodelDefinition as IExtendedEntityDefinition ?? extendedDefinitions.FirstOrDefault(extendedEntityDefinition => Equals(extendedEntityDefinition.MergedFrom, metamodelDefinition));

                    // Inputs with no extension in the library are silently skipped.
                    if (extension == null)
                    {
                        continue;
                    }

                    // Change history is written only for implementation projects, using the
                    // project's own context. The delete below runs for every project type.
                    if (projectDefinition.ProjectType == ProjectType.Implementation)
                    {
                        ChangeHistoryService.Current.LogChange(extension, null, projectDefinition.Context);
                    }

                    // Deletion goes through the library service with the caller's operating
                    // context, not the project context used for logging.
                    LibraryDefinitionService.Current.Delete(extension, projectDefinition, operatingContext);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing extensions for library [{0}] in project [{1}]", implementationLibrary, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Removals the extensions.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="elementPacks">The element packs.</param>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="operatingContext">The operating context.</param>
        public void RemoveExtensions(ILibraryDefinition implementationLibrary, IEnumerable<IViewElementPackDefinition> elementPacks, IProjectDefinition projectDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Loads the library's pack extensions once so each input pack can be matched
                // against them.
                var extendedDefinitions = implementationLibrary.ViewElementPackDefinitions.OfType<IExtendedViewElementPackDefinition>().ToList();
                var metamodelDefinitions = elementPacks.ToList();
                foreach (var metamodelDefinition in metamodelDefinitions)
                {
                    // An input that is itself a pack extension is deleted directly. Otherwise the
                    // first extension merged from it is used.
                    var extension = metamodelDefinition as IExtendedViewElementPackDefinition ?? extendedDefinitions.FirstOrDefault(extendedEntityDefinition => Equals(extendedEntityDefinition.MergedFrom, metamodelDefinition));

                    if (extension == null)
                    {
                        continue;
                    }

                    // Only implementation projects record the removal in change history; the
                    // delete itself is unconditional.
                    if (projectDefinition.ProjectType == ProjectType.Implementation)
                    {
                        ChangeHistoryService.Current.LogChange(extension, null, projectDefinition.Context);
                    }

                    LibraryDefinitionService.Current.Delete(extension, projectDefinition, operatingContext);
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing element pack extensions for library [{0}] in project [{1}]", implementationLibrary, projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Finds the entities with local changes.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns></returns>
        public IList<IEntityDefinition> FindEntitiesWithLocalChanges(ILibraryDefinition implementationLibrary, IOperatingContext operatingContext)
        {
            try
            {
                // Only extension entities of the library are considered for the first half of the
                // result.
                var extendedEntityDefinitions = implementationLibrary.EntityDefinitions.OfType<IExtendedEntityDefinition>().ToList();
                // Keeps extensions that are their own canonical entity and maps each to its
                // MergedFrom metamodel entity. The query is lazy, so the canonical lookups run
                // when the final ToList executes.
                var existingEntities = extendedEntityDefinitions.Where(entity => Equals(TranslationModelManagementService.Current.FindCanonicalEntity(entity, operatingContext), entity)).Select(entity => entity.MergedFrom);
                // For non-extension entities with a base, takes that BasedOn. It keeps it only
                // when the base is itself one of this library's extensions. Example: a new entity
                // Invoice based on the library's Customer extension contributes that extension.
                var newEntities = implementationLibrary.EntityDefinitions.NotOfType(typeof(IExtendedEntityDefinition)).Where(entity => entity.BasedOn != null).Select(entity => entity.BasedOn).Intersect(extendedEntityDefinitions);

                // The result therefore mixes metamodel entities (from MergedFrom) with
                // implementation extensions (from BasedOn). The union removes duplicates.
                return existingEntities.Union(newEntities).Distinct().ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding entities with local changes for library [{0}]", implementationLibrary);
                throw;
            }
        }

        /// <summary>
        /// Finds the used entities.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <returns></returns>
        public IList<IEntityDefinition> FindUsedEntities(ILibraryDefinition implementationLibrary, IOperatingContext operatingContext)
        {
            try
            {
                var extendedEntityDefinitions = implementationLibrary.EntityDefinitions.OfType<IExtendedEntityDefinition>().ToList();
                // Extensions the translation service reports as used are mapped to their metamodel
                // entity. A HashSet keeps every addition below free of duplicates, and its
                // enumeration order is not defined.
                var existingEntities = extendedEntityDefinitions.Where(entity => TranslationModelManagementService.Current.IsUsedImplementationEntity(entity, operatingContext)).Select(entity => entity.MergedFrom).ToHashSet();

                // Non-extension entities are materialized because they are walked twice: once for
                // bases and once for property types.
                var newEntityDefinitions = implementationLibrary.EntityDefinitions.NotOfType(typeof(IExtendedEntityDefinition)).ToList();
                // As in FindEntitiesWithLocalChanges, only bases that are this library's
                // extensions are kept.
                var newEntities = newEntityDefinitions.Where(entity => entity.BasedOn != null).Select(entity => entity.BasedOn).Intersect(extendedEntityDefinitions);

                existingEntities.AddRange(newEntities);

                // Each non-extension entity's property types are checked for references to
                // extension entities.
                foreach (var newEntityDefinition in newEntityDefinitions)
                {
                    var properties = newEntityDefinition.Properties.ToList();

                    if (properties.Any())
                    {
                        foreach (var property in properties)
                        {
                            // The property's type is resolved by id, and its inner type's id is
                            // then looked up as an entity. Example: a property typed as a list of
                            // an extended Line entity adds the Line extension.
                            var propertyDataType = TypeDefinitionService.Current.FindById(property.PropertyTypeId);

                            var customEntity = EntityDefinitionService.Current.FindById(propertyDataType.InnerTypeDefinition.Id) as IExtendedEntityDefinition;

                            // Inner types that do not resolve to an extension entity add nothing.
                            if (customEntity != null)
                            {
                                existingEntities.Add(customEntity);
                            }
                        }
                    }
                }

                return existingEntities.ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding entities used in the implementation library [{0}]", implementationLibrary);
                throw;
            }
        }

        /// <summary>
        /// Finds the view element packs with local changes.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <returns></returns>
        public IEnumerable<IExtendedViewElementPackDefinition> FindViewElementPacksWithLocalChanges(ILibraryDefinition implementationLibrary)
        {
            try
            {
                // A pack extension qualifies when any of its properties or process properties
                // reports a local implementation when called with true. The ToList makes the
                // evaluation happen inside the try block.
                return implementationLibrary.ViewElementPackDefinitions.OfType<IExtendedViewElementPackDefinition>().Where(elementPack => elementPack.Properties.Union(elementPack.ProcessProperties).Any(property => property.DetermineIfLocalImplementation(true))).ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding view element packs with local changes for library [{0}]", implementationLibrary);
                throw;
            }
        }

        /// <summary>
        /// Finds the service parameter entities.
        /// </summary>
        /// <param name="operatingContext">The operating context to also attempt searching for.</param>
        /// <returns></returns>
        public IEnumerable<IEntityDefinition> FindServiceParameterEntities(IOperatingContext operatingContext)
        {
            try
            {
                // The set merges parameter entities from the four service kinds. An entity used by
                // several kinds appears once, and the result has no defined order.
                var results = new HashSet<IEntityDefinition>();
                results.AddRange(ExternalProcessDefinitionService.Current.FindParameterEntities(operatingContext));
                results.AddRange(SoapServiceProcessDefinitionService.Current.FindParameterEntities(operatingContext));
                results.AddRange(RestServiceProcessDefinitionService.Current.FindParameterEntities(operatingContext));
                results.AddRange(GrpcServiceProcessDefinitionService.Current.FindParameterEntities(operatingContext));
                return results;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding service parameter entities");
                throw;
            }
        }

        /// <summary>
        /// Calculates the metrics within the specified project.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <returns></returns>
        public ProjectMetrics CalculateMetrics(IProjectDefinition projectDefinition)
        {
            try
            {
                Guard.State(projectDefinition.ProjectType != ProjectType.Implementation, "Metrics can only be generated in implementation projects");

                // The compute steps below each write their own fields on this object. A field that
                // a step does not set keeps its default value.
                var metrics = new ProjectMetrics();

                ComputeQueryAndWebServiceMetrics(projectDefinition, metrics);

                ComputeEntityMetrics(projectDefinition, metrics);

                ComputeViewMetrics(projectDefinition, metrics);

                ComputeViewElementPackMetrics(projectDefinition, metrics);

                // Lines of code are set only when a last build path and its CSharp output
                // directory both exist.
                ComputeGeneratedLinesOfCode(projectDefinition, metrics);

                return metrics;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "calculating metrics for project [{0}]", projectDefinition);
                throw;
            }
        }

        /// <summary>
        /// Gets the implementation version of data type.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <returns></returns>
        public ITypeDefinition GetImplementationVersionOfDataType(ILibraryDefinition implementationLibrary, ITypeDefinition dataType)
        {
            try
            {
                // Passing no context map means only extensions already in the library are matched,
                // by name.
                return GetImplementationVersionOfDataType(implementationLibrary, dataType, null);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting implementation version from library [{0}] for type [{1}]", implementationLibrary, dataType);
                throw;
            }
        }

        /// <summary>
        /// Gets the implementation version of entity.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <returns></returns>
        public IEntityDefinition GetImplementationVersionOfEntity(ILibraryDefinition implementationLibrary, IEntityDefinition entityDefinition)
        {
            try
            {
                // Candidates are matched by name across all library entities, extended or not.
                var extendedEntityDefinitions = implementationLibrary.EntityDefinitions.Where(currentEntityDefinition => currentEntityDefinition.Name == entityDefinition.Name).ToList();
                // With exactly one match, that entity is returned without checking what it was
                // merged from. With none, the result is null.
                var result = extendedEntityDefinitions.FirstOrDefault();

                if (extendedEntityDefinitions.Count > 1)
                {
                    // With several same-named candidates, only an extension merged from this exact
                    // entity id qualifies. Example: candidates plain Customer and an extension
                    // merged from id X; asking with id X returns the extension, asking with id Y
                    // returns null.
                    result = extendedEntityDefinitions.FirstOrDefault(currentEntity => currentEntity is IExtendedEntityDefinition o && o.MergedFrom.Id == entityDefinition.Id);
                }

                return result;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting implementation version of entity [{0}]", entityDefinition);
                throw;
            }
        }

        /// <summary>
        /// Gets the implementation version of process.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="processDefinition">The process definition.</param>
        /// <returns></returns>
        public IProcessDefinition GetImplementationVersionOfProcess(ILibraryDefinition implementationLibrary, IProcessDefinition processDefinition)
        {
            try
            {
                // Only processes owned by an entity are looked up in the implementation library;
                // any other process is returned unchanged.
                if (processDefinition.Owner is IEntityDefinition entityDefinition)
                {
                    var implementationEntityDefinition = GetImplementationVersionOfEntity(implementationLibrary, entityDefinition);

                    // With no implementation entity there is no implementation process either.
                    var tempResult = implementationEntityDefinition?.ProcessProperties.FirstOrDefault(property => property.Name == processDefinition.Name).IfNotNull(property => property.ProcessDefinition);

                    // The implementation process is the one held by the first process property
                    // with the same name. When that lookup yields null, the input process is
                    // returned below.
                    if (tempResult != null)
                    {
                        return tempResult;
                    }
                }

                return processDefinition;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "getting implementation version of process [{0}] from library [{1}]", processDefinition, implementationLibrary);
                throw;
            }
        }

        #region Private Methods

        /// <summary>
        /// Queues the entity searches.
        /// </summary>
        /// <param name="requiredEntities">The required entities.</param>
        /// <param name="source">The source.</param>
        /// <param name="target">The target.</param>
        private static void QueueEntitySearches(IList<IEntityDefinition> requiredEntities, ILibraryDefinition source, MetamodelGatheringBag target)
        {
            // Library entities already tracked as existing or new extensions are excluded. The
            // query is lazy and reads the bag's dictionaries each time it is enumerated.
            var uniqueEntities = source.EntityDefinitions.Except(target.ExistingEntityDefinitions.Values).Except(target.NewEntityDefinitions.Values);
            if (uniqueEntities.IsNotEmpty())
            {
                // ToList materializes the join before the loop adds to ExistingEntityDefinitions.
                // Enumerating the lazy query while the dictionary changes would throw
                // InvalidOperationException. The join keeps the order of the first argument, which
                // GenerateExtensions passes as the full ordered entity list.
                foreach (var entity in requiredEntities.Join(uniqueEntities, orderedEntity => orderedEntity, currentEntity => currentEntity, (orderedEntity, currentEntity) => orderedEntity).ToList())
                {
                    // The adjustments work on a clone, keyed by the library entity itself. The
                    // stored entity changes only if GenerateExtensions later finds the clone
                    // modified and applies UpdateFrom.
                    var clonedEntity = (IEntityDefinition)entity.Clone();
                    target.ExistingEntityDefinitions.Add(entity, clonedEntity);
                    // New extensions from the bag are passed so references can point at extensions
                    // that are not persisted yet.
                    AjustEntityCustomDataTypesFromTargetEntities(source, target.NewEntityDefinitions, clonedEntity);
                }
            }
        }

        /// <summary>
        /// Ajusts the entity custom data types from target entities.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="contextEntities">The context entities.</param>
        /// <param name="entity">The entity.</param>
        private static void AjustEntityCustomDataTypesFromTargetEntities(ILibraryDefinition implementationLibrary, Dictionary<IEntityDefinition, IExtendedEntityDefinition> contextEntities, IEntityDefinition entity)
        {
            // Simple property types are replaced with their implementation versions, or left as
            // they are when none exists.
            foreach (var property in entity.Properties.SimpleProperties)
            {
                property.DataType = GetImplementationVersionOfDataType(implementationLibrary, property.DataType, contextEntities);
            }

            // Child entity properties are repointed to a same-named implementation extension when
            // one is found.
            foreach (var property in entity.Properties.ChildEntityProperties)
            {
                property.ChildEntityDefinition = GetImplementationVersionOfEntityBasedUponContextMaps(implementationLibrary, property.ChildEntityDefinition, contextEntities);
            }
        }

        /// <summary>
        /// Gets the implementation version of data type.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="dataType">Type of the data.</param>
        /// <param name="contextEntities">The context entities.</param>
        /// <returns></returns>
        private static ITypeDefinition GetImplementationVersionOfDataType(ILibraryDefinition implementationLibrary, ITypeDefinition dataType, Dictionary<IEntityDefinition, IExtendedEntityDefinition> contextEntities)
        {
            // The input type is returned unchanged unless a different implementation version is
            // found below.
            ITypeDefinition result = dataType;

            // Only list, entity and view element pack types can have implementation versions; any
            // other type returns as is.
            if (dataType.IsList() || dataType.IsEntity() || dataType.IsViewElementPack())
            {
                ITypeDefinition actualDataType = dataType;

                if (dataType.IsList())
                {
                    // Lists are unwrapped so the element type is what gets matched; the list
                    // wrapper is rebuilt around the replacement.
                    actualDataType = dataType.InnerTypeDefinition;
                }

                // check if this type is an entity
                if (actualDataType.ModelDefinition is IEntityDefinition entityDefinition)
                {
                    var refEntity = GetImplementationVersionOfEntityBasedUponContextMaps(implementationLibrary, entityDefinition, contextEntities);

                    // A new lazy reference is built only when the implementation version differs
                    // from the original. Example: List of Customer, where the library has a
                    // Customer extension, becomes a new list of a lazy type with that extension's
                    // id and name.
                    if (!Equals(refEntity, entityDefinition))
                    {
                        if (dataType.IsList())
                        {
                            result = new ListTypeDefinition(new LazyComplexTypeDefinition(refEntity.Id, refEntity.Name));
                        }
                        else
                        {
                            result = new LazyComplexTypeDefinition(refEntity.Id, refEntity.Name);
                        }
                    }
                }

                // check if this type is a view element pack
                if (actualDataType.ModelDefinition is IViewElementPackDefinition viewElementPack)
                {
                    // Packs are matched only against the library's pack extensions; the context
                    // map is not consulted for them.
                    var refEntity = GetImplementationVersionOfElementPackDefinition(implementationLibrary, viewElementPack);

                    if (!Equals(refEntity, viewElementPack))
                    {
                        if (dataType.IsList())
                        {
                            result = new ListTypeDefinition(new LazyComplexTypeDefinition(refEntity.Id, refEntity.Name));
                        }
                        else
                        {
                            result = new LazyComplexTypeDefinition(refEntity.Id, refEntity.Name);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the most derived entity definition.
        /// </summary>
        /// <param name="currentLibraryDefinition">The current library definition.</param>
        /// <param name="currentEntity">The current entity.</param>
        /// <param name="contextEntities">The context entities.</param>
        /// <returns></returns>
        private static IEntityDefinition GetImplementationVersionOfEntityBasedUponContextMaps(ILibraryDefinition currentLibraryDefinition, IEntityDefinition currentEntity, Dictionary<IEntityDefinition, IExtendedEntityDefinition> contextEntities)
        {
            // The library's extensions are searched by name first. If none match, the new
            // extensions in the context map are searched, and a null map skips that step. Because
            // matching is by name only, a same-named extension of a different entity would also be
            // returned.
            var extendableEntity = currentLibraryDefinition.EntityDefinitions.OfType<IExtendedEntityDefinition>().FirstOrDefault(currentEntityDefinition => currentEntityDefinition.Name == currentEntity.Name) ?? contextEntities?.Values.FirstOrDefault(currentEntityDefinition => currentEntityDefinition.Name == currentEntity.Name);

            // Falls back to the input entity, so callers can compare the result with the input to
            // detect a replacement.
            return extendableEntity ?? currentEntity;
        }

        /// <summary>
        /// Gets the element pack definition.
        /// </summary>
        /// <param name="currentLibraryDefinition">The current library definition.</param>
        /// <param name="currentEntity">The current entity.</param>
        /// <returns></returns>
        private static IViewElementPackDefinition GetImplementationVersionOfElementPackDefinition(ILibraryDefinition currentLibraryDefinition, IViewElementPackDefinition currentEntity)
        {
            // The first pack extension in the library with the same name wins; otherwise the input
            // pack is returned.
            IViewElementPackDefinition result = currentLibraryDefinition.ViewElementPackDefinitions.OfType<IExtendedViewElementPackDefinition>().FirstOrDefault(currentEntityDefinition => currentEntityDefinition.Name == currentEntity.Name);

            return result ?? currentEntity;
        }

        /// <summary>
        /// Determines whether any of the specified entities is a descendant or extension of the current entity.
        /// </summary>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="currentEntityDefinition">The current entity definition.</param>
        /// <param name="entities">The entities to search.</param>
        /// <returns>
        ///   <c>true</c> if any of the specified entities is a descendant or extension; otherwise, <c>false</c>.
        /// </returns>
        private bool DetermineIsDescendent(IOperatingContext operatingContext, IEntityDefinition currentEntityDefinition, IList<IEntityDefinition> entities)
        {
            // Both queries pass false as their third argument; descendants are then narrowed to
            // those sharing the entity's name.
            var extensions = EntityDefinitionService.Current.FindExtensions(currentEntityDefinition, operatingContext, false);
            var descendants = EntityDefinitionService.Current.FindDescendants(currentEntityDefinition, operatingContext, false).Where(descendentEntity => descendentEntity.Name == currentEntityDefinition.Name);

            // Intersect uses default equality, and Any stops at the first common element.
            var intersectDescendants = entities.Intersect(descendants).Any();
            var intersectExtensions = entities.Intersect(extensions).Any();

            return (intersectDescendants || intersectExtensions);
        }

        /// <summary>
        /// Tracks the entities that can possibly have extension changes.
        /// </summary>
        /// <param name="requiredEntities">The required entities.</param>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <returns>MetamodelGatheringBag.</returns>
        private MetamodelGatheringBag TrackEntitiesThatCanPossiblyHaveExtensionChanges(IList<IEntityDefinition> requiredEntities, ILibraryDefinition implementationLibrary)
        {
            // Each required entity ends up in exactly one of the bag's two dictionaries. The bag
            // is keyed by the metamodel entity.
            var needProcessing = new MetamodelGatheringBag();
            foreach (var entity in requiredEntities)
            {
                // The implementation extension is found by name only, and the first match is used.
                var extendableEntity = implementationLibrary.EntityDefinitions.OfType<IExtendedEntityDefinition>().FirstOrDefault(extendedEntityDefinition => extendedEntityDefinition.Name == entity.Name);

                if (extendableEntity != null)
                {
                    // An immutable extension is replaced by a clone, so the changes below are made
                    // on a copy. The stored instance changes only through UpdateFrom if the copy
                    // turns out modified.
                    if (extendableEntity.IsImmutable)
                    {
                        extendableEntity = extendableEntity.Clone() as IExtendedEntityDefinition;
                    }
                    // The merge source is pointed at this metamodel entity and its base is copied.
                    // If that base lies outside the implementation library, RepairBasedOn replaces
                    // it later. The cache is invalidated before Refresh so Refresh works from the
                    // updated source and base.
                    extendableEntity.UpdateMergeSource(entity.Id);
                    extendableEntity.BasedOn = entity.BasedOn;
                    extendableEntity.InvalidateExtendedEntityCache();
                    extendableEntity.Refresh();

                    // For a missing model the previously recorded name is kept rather than
                    // overwritten.
                    if (!entity.IsMissingModel)
                    {
                        extendableEntity.LastKnownName = entity.Name;
                    }

                    needProcessing.ExistingEntityDefinitions.Add(entity, extendableEntity);
                }
                else
                {
                    // Enumeration entities get an enumeration extension, and all others a plain
                    // one. Each gets a fresh id, records the metamodel entity id, and belongs to
                    // the implementation library.
                    var extendedEntity = entity is EnumerationEntityDefinition ? (IExtendedEntityDefinition)new ExtendedEnumerationEntityDefinition(entity.Name, GuidIdentifier.NewGuid, entity.Id, implementationLibrary.LibraryDco) : new ExtendedEntityDefinition(entity.Name, GuidIdentifier.NewGuid, entity.Id, implementationLibrary.LibraryDco);

                    // The namespace is derived from the implementation library and the extension's
                    // model type before the extension is refreshed.
                    extendedEntity.Namespace = new NamespaceInfo(implementationLibrary, extendedEntity.ModelType);
                    extendedEntity.Refresh();

                    // Dictionary.Add throws ArgumentException if the same required entity arrives
                    // twice.
                    needProcessing.NewEntityDefinitions.Add(entity, extendedEntity);
                }
            }

            return needProcessing;
        }

        /// <summary>
        /// Tracks the view element packs that can possibly have extension changes.
        /// </summary>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="elementPacks">The element packs.</param>
        /// <returns></returns>
        private MetamodelElementPackGatheringBag TrackViewElementPacksThatCanPossiblyHaveExtensionChanges(ILibraryDefinition implementationLibrary, IEnumerable<IViewElementPackDefinition> elementPacks)
        {
            var needProcessing = new MetamodelElementPackGatheringBag();
            foreach (var elementPack in elementPacks)
            {
                // Pack extensions are found by name, taking the first match.
                var extension = implementationLibrary.ViewElementPackDefinitions.OfType<IExtendedViewElementPackDefinition>().FirstOrDefault(elementPackDefinition => elementPackDefinition.Name == elementPack.Name);

                if (extension != null)
                {
                    // An immutable pack extension is cloned so the name update and property
                    // refresh touch only the copy.
                    if (extension.IsImmutable)
                    {
                        extension = extension.Clone() as IExtendedViewElementPackDefinition;
                    }

                    if (!elementPack.IsMissingModel)
                    {
                        extension.LastKnownName = elementPack.Name;
                    }

                    // Properties are refreshed after LastKnownName is set, for both existing and
                    // new pack extensions.
                    extension.RefreshProperties();

                    needProcessing.ExistingViewElementPackDefinitions.Add(elementPack, extension);
                }
                else
                {
                    var namespaceInfo = new NamespaceInfo(implementationLibrary, elementPack.ModelType);
                    // The metamodel pack builds its own extension with a fresh id, the library's
                    // data carrier and the namespace computed above.
                    var extendedElementPack = elementPack.CreateExtension(GuidIdentifier.NewGuid, implementationLibrary.LibraryDco, namespaceInfo);
                    extendedElementPack.RefreshProperties();
                    needProcessing.NewViewElementPackDefinitions.Add(elementPack, extendedElementPack);
                }
            }

            return needProcessing;
        }

        /// <summary>
        /// Repairs the based on.
        /// </summary>
        /// <param name="requiredEntities">The required entities.</param>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="needProcessing">The need processing.</param>
        private void RepairBasedOn(IList<IEntityDefinition> requiredEntities, ILibraryDefinition implementationLibrary, MetamodelGatheringBag needProcessing)
        {
            foreach (var requiredEntity in requiredEntities)
            {
                // Existing extensions are checked before new ones for each required entity.
                if (needProcessing.ExistingEntityDefinitions.TryGetValue(requiredEntity, out var extension))
                {
                    // Only a base living outside the implementation library is repaired; a base
                    // already inside it is left alone.
                    if (extension.BasedOn != null && !Equals(extension.BasedOn.LibraryDefinition, implementationLibrary))
                    {
                        RepairBasedOn(extension, implementationLibrary, needProcessing);
                    }
                }
                else if (needProcessing.NewEntityDefinitions.TryGetValue(requiredEntity, out var newEntityDefinition))
                {
                    if (newEntityDefinition.BasedOn != null && !Equals(newEntityDefinition.BasedOn.LibraryDefinition, implementationLibrary))
                    {
                        RepairBasedOn(newEntityDefinition, implementationLibrary, needProcessing);
                    }
                }
            }
        }

        /// <summary>
        /// Repairs the based on.
        /// </summary>
        /// <param name="entityDefinition">The entity definition.</param>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="needProcessing">The need processing.</param>
        private void RepairBasedOn(IEntityDefinition entityDefinition, ILibraryDefinition implementationLibrary, MetamodelGatheringBag needProcessing)
        {
            // The ancestor found here is resolved to an extension in order: first a new extension
            // keyed by the ancestor, then a tracked existing one with its name, then a library
            // extension with its name. Example: if the service returns Base for a Child extension,
            // Child's BasedOn becomes Base's extension.
            var oldestAncestor = EntityDefinitionService.Current.FindFirstAncestorWithDifferentName(entityDefinition);

            if (oldestAncestor != null)
            {
                if (!needProcessing.NewEntityDefinitions.TryGetValue(oldestAncestor, out var extendedEntityDefinition))
                {
                    // Existing values are typed as IEntityDefinition, so a non-extension match
                    // casts to null and the search falls through to the library.
                    extendedEntityDefinition = needProcessing.ExistingEntityDefinitions.Values.FirstOrDefault(existingEntity => existingEntity.Name == oldestAncestor.Name) as IExtendedEntityDefinition;

                    if (extendedEntityDefinition == null)
                    {
                        extendedEntityDefinition = implementationLibrary.EntityDefinitions.OfType<IExtendedEntityDefinition>().FirstOrDefault(currentEntityDefinition => currentEntityDefinition.Name == oldestAncestor.Name);
                    }
                }

                // No assignment is made when the candidate is the entity itself or already its
                // base, so an unchanged base causes no Refresh.
                if (extendedEntityDefinition != null && !Equals(extendedEntityDefinition, entityDefinition) && !Equals(extendedEntityDefinition, entityDefinition.BasedOn))
                {
                    entityDefinition.BasedOn = extendedEntityDefinition;
                    entityDefinition.Refresh();
                }
            }
        }

        /// <summary>
        /// Updates the extension custom identifier and custom type references.
        /// </summary>
        /// <param name="requiredEntities">The required entities.</param>
        /// <param name="orderedEntities">The ordered entities.</param>
        /// <param name="implementationLibrary">The implementation library.</param>
        /// <param name="needProcessing">The tracking class.</param>
        private static void UpdateExtensionCustomIdAndCustomTypeReferences(IList<IEntityDefinition> requiredEntities, IList<IEntityDefinition> orderedEntities, ILibraryDefinition implementationLibrary, MetamodelGatheringBag needProcessing)
        {
            // Each required entity's tracked extension has its property types retargeted. New
            // extensions are checked before existing ones.
            foreach (var requiredEntity in requiredEntities)
            {
                if (needProcessing.NewEntityDefinitions.TryGetValue(requiredEntity, out var newEntityDefinition))
                {
                    AjustEntityCustomDataTypesFromTargetEntities(implementationLibrary, needProcessing.NewEntityDefinitions, newEntityDefinition);
                }
                else if (needProcessing.ExistingEntityDefinitions.TryGetValue(requiredEntity, out var existingEntityDefinition))
                {
                    AjustEntityCustomDataTypesFromTargetEntities(implementationLibrary, needProcessing.NewEntityDefinitions, existingEntityDefinition);
                }
            }

            // The full ordered list is passed, not the required subset. Every
            // implementation-library entity in that list that is not yet tracked is cloned,
            // retargeted and added as existing. GenerateExtensions then persists it if the clone
            // is modified.
            QueueEntitySearches(orderedEntities, implementationLibrary, needProcessing);
        }

        /// <summary>
        /// Computes the query and web service metrics.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="projectMetrics">The project metrics.</param>
        private void ComputeQueryAndWebServiceMetrics(IProjectDefinition projectDefinition, ProjectMetrics projectMetrics)
        {
            // CALCULATE QUERY METRICS
            var queryServiceMetrics = QueryServiceDefinitionService.Current.RetrieveDefinitions(projectDefinition.Context).Count();

            // Query services are counted across the whole project context. Web services count only
            // SOAP definitions that belong to the implementation library.
            var webServiceMetrics = SoapServiceProcessDefinitionService.Current.RetrieveDefinitions(projectDefinition.Context).Count(serviceDefinition => Equals(serviceDefinition.LibraryDefinition, projectDefinition.ImplementationLibrary));

            // RECORD THE DATA on the PROJECT
            projectMetrics.QueryServiceMetrics = queryServiceMetrics;
            projectMetrics.WebServiceMetrics = webServiceMetrics;
        }

        /// <summary>
        /// Computes the entity metrics.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="projectMetrics">The project metrics.</param>
        private void ComputeEntityMetrics(IProjectDefinition projectDefinition, ProjectMetrics projectMetrics)
        {
            // CALCULATE ENTITY METRICS
            var entityDefinitions = EntityDefinitionService.Current.RetrieveDefinitions(projectDefinition.Context).ToList();
            // Every entity definition in the project context is counted, extensions included.
            var entityMetrics = entityDefinitions.Count;

            // A property counts when it has no source property, or its root property's owner has
            // the same name as its owner, or it reports local implementation for false. Example: a
            // property inherited from a differently named base counts only when it is a local
            // implementation.
            var properties = entityDefinitions
                                       .SelectMany(entityDefinition => entityDefinition.Properties)
                                       .Where(property => property.SourceProperty == null || Equals(property.FindRootProperty().Owner.Name, property.Owner.Name) || property.DetermineIfLocalImplementation(false)).ToList();
            var entityPropertiesMetrics = properties.Count;

            // Distinct makes a process shared by several properties count once.
            var processes = entityDefinitions.SelectMany(entity => entity.ProcessProperties).Select(property => property.ProcessDefinition).Distinct().ToList();
            var entityBehaviorMetrics = processes.Count;

            // Node counts are summed with PLINQ, so RetrieveProcessModel is called from several
            // threads at once.
            var entityBehaviorProcessNodeMetrics = processes.AsParallel().Select(process => process.RetrieveProcessModel().Nodes.Count).Sum();

            // RECORD THE DATA on the PROJECT
            projectMetrics.EntityMetrics = entityMetrics;
            projectMetrics.EntityPropertiesMetrics = entityPropertiesMetrics;
            projectMetrics.EntityBehaviorMetrics = entityBehaviorMetrics;
            projectMetrics.EntityBehaviorProcessNodeMetrics = entityBehaviorProcessNodeMetrics;
        }

        /// <summary>
        /// Computes the view metrics.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="projectMetrics">The project metrics.</param>
        private void ComputeViewMetrics(IProjectDefinition projectDefinition, ProjectMetrics projectMetrics)
        {
            // CALCULATE VIEW METRICS
            var viewDefinitions = ViewDefinitionService.Current.RetrieveDefinitions(projectDefinition.Context).ToList();
            var viewMetrics = viewDefinitions.Count;

            // Diagram nodes of all views are summed in parallel; each view's count is taken
            // independently.
            var viewElementMetrics = viewDefinitions.AsParallel().Select(viewDefinition => viewDefinition.RetrieveAllDiagramNodes().Count()).Sum();

            // HasFlag also selects processes whose classification combines View with other flags.
            var processes = ProcessDefinitionService.Current.RetrieveDefinitions(projectDefinition.Context).Where(processDefinition => processDefinition.Classification.HasFlag(ProcessClassificationType.View)).ToList();
            var viewBehaviorMetrics = processes.Count;

            // Node counts of the view processes are summed in parallel, the same way as for entity
            // behaviors.
            var viewBehaviorProcessNodeMetrics = processes.AsParallel().Select(processDefinition => processDefinition.RetrieveProcessModel().Nodes.Count).Sum();

            // RECORD THE DATA on the PROJECT
            projectMetrics.ViewMetrics = viewMetrics;
            projectMetrics.ViewElementMetrics = viewElementMetrics;
            projectMetrics.ViewBehaviorMetrics = viewBehaviorMetrics;
            projectMetrics.ViewBehaviorProcessNodeMetrics = viewBehaviorProcessNodeMetrics;
        }

        /// <summary>
        /// Computes the view element pack metrics.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="projectMetrics">The project metrics.</param>
        private void ComputeViewElementPackMetrics(IProjectDefinition projectDefinition, ProjectMetrics projectMetrics)
        {
            // CALCULATE ELEMENT PACK METRICS
            var viewElementPackDefinitions = ViewElementPackDefinitionService.Current.RetrieveDefinitions(projectDefinition.Context)
                                                                             .NotOfType(typeof(IExtendedViewElementPackDefinition)).ToList();

            // Diagram nodes of those packs are summed in parallel.
            var elementPackElementMetrics = viewElementPackDefinitions.AsParallel().Select(viewElementPackDefinition => viewElementPackDefinition.RetrieveAllDiagramNodes().Count()).Sum();

            // Processes classified with the ViewElementPack flag, alone or combined with others,
            // are counted.
            var processes = ProcessDefinitionService.Current.RetrieveDefinitions(projectDefinition.Context)
                                                    .Where(processDefinition => processDefinition.Classification.HasFlag(ProcessClassificationType.ViewElementPack)).ToList();
            var elementPackBehaviorMetrics = processes.Count;

            var elementPackBehaviorProcessNodeMetrics = processes.AsParallel().Select(processDefinition => processDefinition.RetrieveProcessModel().Nodes.Count).Sum();

            // The pack count is the distinct union of non-extension packs and the owners of pack
            // processes. A pack that also owns such processes is counted once.
            var elementPackMetrics = new HashSet<IPropertiesProviderModelDefinition>(viewElementPackDefinitions);
            elementPackMetrics.AddRange(processes.Select(process => process.Owner));

            // RECORD THE DATA on the PROJECT
            projectMetrics.ElementPackMetrics = elementPackMetrics.Count;
            projectMetrics.ElementPackElementMetrics = elementPackElementMetrics;
            projectMetrics.ElementPackBehaviorMetrics = elementPackBehaviorMetrics;
            projectMetrics.ElementPackBehaviorProcessNodeMetrics = elementPackBehaviorProcessNodeMetrics;
        }

        /// <summary>
        /// Computes the generated lines of code within the come C# generator output.
        /// </summary>
        /// <param name="projectDefinition">The project definition.</param>
        /// <param name="projectMetrics">The project metrics.</param>
        private void ComputeGeneratedLinesOfCode(IProjectDefinition projectDefinition, ProjectMetrics projectMetrics)
        {
            // CALCULATE GENERATED LINES OF CODE
            var lastBuildLocation = FileSystemPathService.Current.GetLastProjectBuildPath(projectDefinition.GetBuildPath());

            if (lastBuildLocation.IsNotEmpty())
            {
                // The CSharp subdirectory is used only as an existence check for generated output.
                var csharpOutputDirectory = Path.Combine(lastBuildLocation, "CSharp");

                if (FileSystemAccessService.Current.DirectoryExists(csharpOutputDirectory))
                {
                    // Lines are counted in files with the cs and html extensions, starting from
                    // the build location itself rather than the CSharp subdirectory.
                    projectMetrics.GeneratedLinesOfCode = FileSystemAccessService.Current.CalculateFileLineCount(lastBuildLocation, new[] { "cs", "html" });
                }
            }
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Gathers the new and existing entity extensions that need processing.
        /// </summary>
        private class MetamodelGatheringBag
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MetamodelGatheringBag"/> class.
            /// </summary>
            public MetamodelGatheringBag()
            {
                // Both dictionaries use the keys' default equality. Existing values are typed
                // IEntityDefinition because QueueEntitySearches also stores clones of library
                // entities there.
                NewEntityDefinitions = new Dictionary<IEntityDefinition, IExtendedEntityDefinition>();
                ExistingEntityDefinitions = new Dictionary<IEntityDefinition, IEntityDefinition>();
            }

            /// <summary>
            /// Gets the newly created extensions keyed by their metamodel entity.
            /// </summary>
            public Dictionary<IEntityDefinition, IExtendedEntityDefinition> NewEntityDefinitions { get; private set; }

            /// <summary>
            /// Gets the existing extensions keyed by their metamodel entity.
            /// </summary>
            public Dictionary<IEntityDefinition, IEntityDefinition> ExistingEntityDefinitions { get; private set; }
        }

        /// <summary>
        /// Gathers the new and existing view element pack extensions that need processing.
        /// </summary>
        private class MetamodelElementPackGatheringBag
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="MetamodelElementPackGatheringBag"/> class.
            /// </summary>
            public MetamodelElementPackGatheringBag()
            {
                // Same shape as the entity bag: new extensions are typed as extensions, and
                // existing ones are held as plain pack definitions.
                NewViewElementPackDefinitions = new Dictionary<IViewElementPackDefinition, IExtendedViewElementPackDefinition>();
                ExistingViewElementPackDefinitions = new Dictionary<IViewElementPackDefinition, IViewElementPackDefinition>();
            }

            /// <summary>
            /// Gets the newly created extensions keyed by their metamodel element pack.
            /// </summary>
            public Dictionary<IViewElementPackDefinition, IExtendedViewElementPackDefinition> NewViewElementPackDefinitions { get; private set; }

            /// <summary>
            /// Gets the existing extensions keyed by their metamodel element pack.
            /// </summary>
            public Dictionary<IViewElementPackDefinition, IViewElementPackDefinition> ExistingViewElementPackDefinitions { get; private set; }
        }

        #endregion
    }
}

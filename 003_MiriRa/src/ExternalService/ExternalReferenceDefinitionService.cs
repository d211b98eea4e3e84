/*
 * Manages external reference model definitions on top of a shared model-definition base. During
 * load it deserializes definitions from data carriers and registers each one's resources with the
 * resource service. It answers lookups by resource, resource name or dependency name, and saves
 * and persists definitions together with any resources flagged as needing a save. Per-definition
 * detail information is computed lazily from persistence paths and cached until the timestamp
 * changes or missing references are cleared. Placeholder definitions for missing model IDs are
 * created on demand, numbered by a locked counter, and discarded whenever a project load begins or
 * all definitions are removed.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility.ExternalBehavior.ExternalReference;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Events;
using MiriRa.Project;

namespace MiriRa.ExternalService
{
    [Singleton]
    public class ExternalReferenceDefinitionService : ModelDefinitionServiceBase<IExternalReferenceDefinition>, IExternalReferenceDefinitionService
    {
        #region Constants

        #endregion

        #region Static Fields

        #endregion

        #region Fields

        private readonly IExternalReferenceDefinitionXmlSerializer _externalReferenceDefinitionXmlSerializer;
        /// <summary>
        /// Cache of computed detail information keyed by definition Id, filled by
        /// RetrieveExternalReferenceDetail and emptied by OnTimestampUpdated and
        /// RemoveAllMissingReferences.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, ExternalReferenceDetailInformation> _externalReferenceDetailInformation;
        /// <summary>
        /// Guards only the instance counter; the two dictionaries handle their own concurrency.
        /// </summary>
        private readonly object _missingReferenceLock;
        /// <summary>
        /// Placeholder definitions keyed by the missing model Id, so repeated requests for the same
        /// Id return the same placeholder.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, IExternalReferenceDefinition> _missingReferences;
        /// <summary>
        /// Sequence number given to the next placeholder; it starts at 0 and goes back to 0 when
        /// missing references are cleared.
        /// </summary>
        private int _missingReferenceInstanceCount;

        #endregion

        #region Properties

        /// <summary>
        /// Resolves the registered singleton through the service factory on every access instead of
        /// holding a static instance.
        /// </summary>
        public static IExternalReferenceDefinitionService Current => ServiceFactory.Current.GetSingleton<IExternalReferenceDefinitionService>();

        public override ModelType ModelType => ModelType.ExternalReference;

        #endregion

        #region Instance Management

        public ExternalReferenceDefinitionService(IExternalReferenceDefinitionXmlSerializer externalReferenceDefinitionXmlSerializer)
        {
            _missingReferenceLock = new object();

            _externalReferenceDefinitionXmlSerializer = externalReferenceDefinitionXmlSerializer;
            _missingReferences = new ConcurrentDictionary<Identifier, IExternalReferenceDefinition>();
            _externalReferenceDetailInformation = new ConcurrentDictionary<Identifier, ExternalReferenceDetailInformation>();

            // Subscribing here ties placeholder cleanup to the start of every project load for the
            // lifetime of this service.
            ProjectLoadBeginEvent.SubscribeUsing(OnProjectLoadBegin);
        }

        #endregion

        #region Methods

        public IEnumerable<IExternalReferenceDefinition> FindExternalReferenceDefinitions(IExternalReferenceResource resource, IOperatingContext operatingContext)
        {
            try
            {
                // A definition matches when its own reference equals the resource or when any
                // dependency's reference does; the filter is deferred and runs only when the
                // caller enumerates the result.
                return RetrieveDefinitions(operatingContext).Where(referenceDefinition => Equals(referenceDefinition.Reference, resource) || referenceDefinition.Dependencies.Any(x => Equals(x.Reference, resource)));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding external reference definitions");
                throw;
            }
        }

        public bool TryFindResourceExternalReferenceDefinition(string resourceName, IOperatingContext operatingContext, out IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                // Definitions without a main reference are skipped; if two definitions share the
                // name, SingleOrDefault throws, and the exception is logged and rethrown.
                externalReferenceDefinition = RetrieveDefinitions(operatingContext).SingleOrDefault(referenceDefinition => referenceDefinition.Reference != null && Equals(referenceDefinition.Reference.Name, resourceName));

                return externalReferenceDefinition != null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding external reference definition");
                throw;
            }
        }

        public bool TryFindDependencyExternalReferenceDefinition(string dependencyName, IOperatingContext operatingContext, out IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                // Returns the one definition that lists a dependency with this name; a second
                // definition with the same dependency name makes SingleOrDefault throw.
                externalReferenceDefinition =  RetrieveDefinitions(operatingContext).SingleOrDefault(referenceDefinition => referenceDefinition.Dependencies.Any(dependencyResource => Equals(dependencyResource.Reference.Name, dependencyName)));

                return externalReferenceDefinition != null;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding external reference definition");
                throw;
            }
        }

        public bool IsReferenceResourceInUse(string referenceResourceName, IExternalReferenceDefinition currentExternalReferenceDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The definition being edited is excluded by Id so its own reference does not
                // count as a use; main references are checked first, then a second pass over the
                // definitions checks dependencies, and currentExternalReferenceDefinition must not
                // be null.
                if (RetrieveDefinitions(operatingContext).Any(externalReferenceDefinition => externalReferenceDefinition.Id != currentExternalReferenceDefinition.Id &&
                                                                                             externalReferenceDefinition.Reference != null && Equals(externalReferenceDefinition.Reference.Name, referenceResourceName)))
                {
                    return true;
                }

                if (RetrieveDefinitions(operatingContext).Any(externalReferenceDefinition => externalReferenceDefinition.Id != currentExternalReferenceDefinition.Id &&
                                                                                             externalReferenceDefinition.Dependencies.Any(dependency => Equals(dependency.Reference.Name, referenceResourceName))))
                {
                    return true;
                }

                return false;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "determining if reference resource is in use");
                throw;
            }
        }

        public IEnumerable<IExternalReferenceDefinition> FindExternalReferencesAssociatedWithExternalProcesses(IOperatingContext operatingContext)
        {
            try
            {
                // Collects the reference of each external process definition into a set, so a
                // reference used by several processes appears once.
                return ExternalProcessDefinitionService.Current.RetrieveDefinitions(operatingContext).Select(externalProcessDefinition => externalProcessDefinition.ExternalReference).ToHashSet();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding external reference definitions");
                throw;
            }
        }

        public IEnumerable<IExternalProcessDefinition> RetrieveExternalProcessDefinitions(IOperatingContext operatingContext, IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                // Keeps the processes whose reference equals the given definition, sorted by name
                // and materialized with ToList so the filter runs inside this try block.
                return ExternalProcessDefinitionService.Current.RetrieveDefinitions(operatingContext)
                                                                .Where(processDefinition => Equals(processDefinition.ExternalReference, externalReferenceDefinition))
                                                                .OrderBy(processDefinition => processDefinition.Name)
                                                                .ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving REST service processes for service reference [{0}]", externalReferenceDefinition);
                throw;
            }
        }

        public ExternalReferenceDetailInformation RetrieveExternalReferenceDetail(IExternalReferenceDefinition externalReferenceDefinition)
        {
            try
            {
                // On a cache miss the details are built from the main reference's persistence path
                // plus the persistence path of each dependency, in dependency order.
                if (!_externalReferenceDetailInformation.TryGetValue(externalReferenceDefinition.Id, out var information))
                {
                    var libraryPath = externalReferenceDefinition.Reference.PersistencePathDetails.GetPersistencePath();
                    var dependencyResourcesLibraryPath = externalReferenceDefinition.Dependencies.Select(externalReferenceDependency => externalReferenceDependency.Reference.PersistencePathDetails.GetPersistencePath()).ToList();

                    information = ExternalReferenceUtil.GetExternalReferenceDetailInformation(libraryPath, dependencyResourcesLibraryPath);

                    // TryAdd leaves an entry added concurrently by another thread in place, while
                    // this call still returns the value it computed.
                    _externalReferenceDetailInformation.TryAdd(externalReferenceDefinition.Id, information);
                }

                return information;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving details for External Reference [{0}]", externalReferenceDefinition);
                throw;
            }
        }

        public IExternalReferenceDefinition CreateMissingExternalReference(Identifier missingModelId, LibraryDco libraryDco)
        {
            try
            {
                // The factory runs only when no placeholder exists yet for the Id: it builds a
                // MissingExternalReferenceDefinition with the next sequence number and registers
                // it in the model definitions.
                return _missingReferences.GetOrAdd(missingModelId, currentModelId =>
                {
                    var externalReferenceDefinition = new MissingExternalReferenceDefinition(currentModelId, libraryDco, GetNextMissingReferenceInstanceCount());

                    // Registered under the current project's context rather than a caller-supplied
                    // one, since this method receives no context.
                    ModelDefinitions.Add(currentModelId, externalReferenceDefinition, ProjectDefinition.Current.Context);

                    return externalReferenceDefinition;
                });
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "creating missing external reference for ID [{0}]", missingModelId);
                throw;
            }
        }

        public override void RemoveAllDefinitions()
        {
            try
            {
                // Placeholders are removed and the detail cache cleared before the base removes
                // every remaining definition.
                RemoveAllMissingReferences();

                base.RemoveAllDefinitions();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "removing all model definitions");
                throw;
            }
        }

        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinitionDco in modelDefinitionDcos)
                {
                    // The owning library is passed to the deserializer, and a null result is
                    // skipped without registering anything.
                    var externalReferenceDefinition = _externalReferenceDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
                    if (externalReferenceDefinition != null)
                    {
                        ModelDefinitions.Add(externalReferenceDefinition.Id, externalReferenceDefinition, operatingContext);

                        // Dependency references come first and the main reference is appended last
                        // by the collection initializer, then all of them are handed to the
                        // resource service together.
                        var resources = new List<IExternalReferenceResource>(externalReferenceDefinition.Dependencies.Select(dependency => dependency.Reference)) { externalReferenceDefinition.Reference };
                        ExternalReferenceResourceService.Current.AddModelDefinitionResources(resources, operatingContext);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "loading external reference definitions");
                throw;
            }
        }

        public override void Save(IExternalReferenceDefinition modelDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // The definition itself is saved through the base first; then the main reference
                // is saved if it is flagged, and finally the flagged dependencies are saved in one
                // SaveAll call.
                base.Save(modelDefinition, operatingContext);

                if (modelDefinition.Reference != null && modelDefinition.Reference.RequiresSave)
                {
                    ExternalReferenceResourceService.Current.Save(modelDefinition.Reference, operatingContext);
                }

                // Deferred query, evaluated when SaveAll enumerates it; references that are null
                // or not flagged for saving are left out.
                var resourcesToSave = modelDefinition.Dependencies.Where(dependency => dependency.Reference != null && dependency.Reference.RequiresSave).Select(dependency => dependency.Reference);

                ExternalReferenceResourceService.Current.SaveAll(resourcesToSave, operatingContext, null);

            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "saving external reference resources");
                throw;
            }
        }

        public override void Persist(IExternalReferenceDefinition modelDefinition)
        {
            try
            {
                // Serializes the definition to XML and writes it to the definition's own
                // persistence path through the base overload.
                Persist(_externalReferenceDefinitionXmlSerializer.Serialize(modelDefinition), modelDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting external reference definition [{0}]", modelDefinition);
                throw;
            }
        }

        /// <summary>
        /// A timestamp change drops all cached detail information, so the next
        /// RetrieveExternalReferenceDetail call recomputes it from the current paths.
        /// </summary>
        protected override void OnTimestampUpdated()
        {
            base.OnTimestampUpdated();

            RemoveAllExternalReferenceDetailInformation();
        }

        private int GetNextMissingReferenceInstanceCount()
        {
            lock (_missingReferenceLock)
            {
                // Postfix increment returns the current value and then advances it: the first
                // placeholder gets 0, the second 1, and so on until a reset.
                return _missingReferenceInstanceCount++;
            }
        }

        private void RemoveAllMissingReferences()
        {
            // Only clears caches and placeholders owned by this service; regular definitions
            // loaded from data carriers stay registered.
            RemoveAllExternalReferenceDetailInformation();
            RemoveAllMissingReferenceDefinitions();
        }

        private void RemoveAllExternalReferenceDetailInformation()
        {
            _externalReferenceDetailInformation.Clear();
        }

        private void RemoveAllMissingReferenceDefinitions()
        {
            // Each placeholder is unregistered from the model definitions before the counter is
            // reset and the dictionary is emptied, so a later request for the same Id builds a
            // fresh placeholder numbered from 0.
            foreach (var externalReference in _missingReferences.Values)
            {
                RemoveDefinition(externalReference);
            }

            ResetMissingReferenceInstanceCount();

            _missingReferences.Clear();
        }

        private void ResetMissingReferenceInstanceCount()
        {
            lock (_missingReferenceLock)
            {
                _missingReferenceInstanceCount = 0;
            }
        }

        /// <summary>
        /// Runs at the start of each project load so placeholders and cached details from the
        /// previous project are not carried into the new one.
        /// </summary>
        private void OnProjectLoadBegin(ProjectLoadBeginEventData projectLoadBeginEventData)
        {
            RemoveAllMissingReferences();
        }

        #endregion
    }
}

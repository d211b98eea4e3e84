/*
 * Keeps a project's loaded process definitions in memory and persists them as XML through an
 * injected serializer, building on the shared model-definition service base. Saving an existing
 * process merges the change into the stored instance and persists it. It then refreshes that
 * process's descendants and its redo correction process from clones taken before the merge, and
 * publishes added, updated, renamed or deleted events. A per-owner timestamp lookup, guarded by a
 * reader-writer lock, is stamped with the current ticks whenever an owner's processes change, and
 * is cleared once a project finishes loading. Placeholders for absent processes are created once
 * per ID and numbered from a shared slot counter. They are discarded, and the counter reset, when
 * a project load begins or all definitions are removed.
 */
namespace MiriRa.Process;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.CorrectionProcess;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using Renravel.Common.Exception;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.TypeDefinition;

/// <summary>
/// Callers reach the service through Current, so the timestamp lookup, the placeholder cache and
/// the slot counter are shared by all of them.
/// </summary>
[Singleton]
public class ProcessDefinitionService : ModelDefinitionServiceBase<IProcessDefinition>, IProcessDefinitionService
{
    #region Fields

    /// <summary>
    /// Guards _processOwnerTimestampLookup, which is a plain Dictionary and so not safe for
    /// concurrent writes; recursion is allowed on this lock.
    /// </summary>
    private readonly ReaderWriterLockSlim _processOwnerTimestampLocker = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
    /// <summary>
    /// Serializes the increment and reset of _variableSlot.
    /// </summary>
    private readonly object _variableSlotLockObject = new object();
    /// <summary>
    /// Placeholder definitions keyed by the missing ID, so each ID yields one placeholder until
    /// ClearState empties the cache.
    /// </summary>
    private readonly ConcurrentDictionary<Identifier, IProcessDefinition> _missingProcessDefinitions;
    private readonly IProcessDefinitionXmlSerializer _processDefinitionXmlSerializer;
    /// <summary>
    /// Maps an owner's ID to the DateTime ticks of the last change to that owner's processes.
    /// </summary>
    private readonly Dictionary<Identifier, long> _processOwnerTimestampLookup;
    /// <summary>
    /// Next slot number handed to a placeholder; it starts at 0 and returns to 0 on each reset.
    /// </summary>
    private int _variableSlot;

    #endregion

    #region Constructors

    public ProcessDefinitionService(IProcessDefinitionXmlSerializer processDefinitionXmlSerializer)
    {
        _processDefinitionXmlSerializer = processDefinitionXmlSerializer;
        _processOwnerTimestampLookup = new Dictionary<Identifier, long>();
        _missingProcessDefinitions = new ConcurrentDictionary<Identifier, IProcessDefinition>();

        // When a project load begins, placeholders from the previous project are removed and slot
        // numbering restarts at 0.
        ProjectLoadBeginEvent.SubscribeUsing(_ => ClearState());
        // Once the project has loaded, the owner timestamp lookup is emptied, so the next
        // RetrieveLastProcessUpdateTimestamp call for each owner stamps a fresh value.
        ProjectLoadedEvent.SubscribeUsing(_ => WriteLock());
        // The diagnostics subscription is deferred to the login init point instead of being made
        // in the constructor.
        ApplicationStartupActionRegistry.RegisterInitAction(InitializationPoint.OnLogin, () =>
        {
            ProcessDiagnosticsStatusChangedEvent.SubscribeUsing(OnDiagnosticsStatusChanged);
        });
    }

    #endregion

    #region  Properties

    public static IProcessDefinitionService Current => ServiceFactory.Current.GetSingleton<IProcessDefinitionService>();
    public override ModelType ModelType => ModelType.Process;

    #endregion

    #region Methods

    /// <summary>
    /// Saves each process on its own, in the order OrderByInheritance returns, and runs the
    /// optional callback after each one. If a save fails, the loop stops, the error is logged and
    /// rethrown, and only the processes before it stay saved with their callback run.
    /// </summary>
    public override void SaveAll(IEnumerable<IProcessDefinition> modelsToSave, IOperatingContext operatingContext, Action<IProcessDefinition> postSaveAction = null)
    {
        try
        {
            foreach (var process in modelsToSave.OrderByInheritance())
            {
                Save(process, operatingContext);
                postSaveAction?.Invoke(process);
            }
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "saving all models of type [{0}]", typeof(IProcessDefinition).Name);
            throw;
        }
    }

    /// <summary>
    /// For each process, in OrderByInheritanceDesc order, the project location entry is deleted
    /// first, then the definition, then the optional callback runs. A failure stops the loop and is
    /// logged and rethrown.
    /// </summary>
    public override void DeleteAll(IEnumerable<IProcessDefinition> modelsToDelete, IProjectDefinition projectDefinition, IOperatingContext operatingContext, Action<IProcessDefinition> postDeleteAction = null)
    {
        try
        {
            foreach (var modelDefinition in modelsToDelete.OrderByInheritanceDesc())
            {
                ProjectLocationService.Current.Delete(projectDefinition, modelDefinition);
                Delete(modelDefinition, operatingContext);
                postDeleteAction?.Invoke(modelDefinition);
            }
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "deleting all models of type [{0}]", typeof(IProcessDefinition).Name);
            throw;
        }
    }

    /// <summary>
    /// Returns the stored ticks for the owner. If there are none, it stamps the current time and
    /// returns that, so a first call never reports "no timestamp".
    /// </summary>
    public long RetrieveLastProcessUpdateTimestamp(IIdentifierProvider processOwner)
    {
        try
        {
            // Lookup hits, the common case, only take the shared read lock.
            _processOwnerTimestampLocker.EnterReadLock();
            try
            {
                if (_processOwnerTimestampLookup.TryGetValue(processOwner.Id, out var ticks))
                    return ticks;
            }
            finally
            {
                // The read lock must be released before the write lock is taken, because
                // ReaderWriterLockSlim does not allow upgrading a plain read lock to a write lock.
                _processOwnerTimestampLocker.ExitReadLock();
            }

            _processOwnerTimestampLocker.EnterWriteLock();
            try
            {
                // Two threads that miss at the same time each store their own now, and the later
                // write wins.
                var now = GetNow();
                _processOwnerTimestampLookup[processOwner.Id] = now;
                return now;
            }
            finally
            {
                _processOwnerTimestampLocker.ExitWriteLock();
            }
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "retrieving last process update timestamp for Process Owner [{0}]", processOwner);
            throw;
        }
    }

    /// <summary>
    /// Collects the element types of list inputs to view-related processes, plus every base type of
    /// those element types.
    /// </summary>
    public IEnumerable<ITypeDefinition> FindViewProcessListInputTypes()
    {
        try
        {
            // Keeps processes whose classification passes HasAnyFlag for one of four View,
            // ViewElement or ViewElementPack pairings with Initialization or EventHandler. From
            // those, it keeps input variables whose type passes HasAnyFlag for List with Entity or
            // List with QueryService, or that send UI parameters, and takes each variable's inner
            // type.
            var types = new HashSet<ITypeDefinition>(ModelDefinitions
                .Select(entry => entry.Value)
                .Where(processDefinition => processDefinition.Classification.HasAnyFlag(
                                             ProcessClassificationType.View | ProcessClassificationType.Initialization,
                                             ProcessClassificationType.View | ProcessClassificationType.EventHandler,
                                             ProcessClassificationType.ViewElement | ProcessClassificationType.EventHandler,
                                             ProcessClassificationType.ViewElementPack | ProcessClassificationType.EventHandler))
                .SelectMany(processDefinition => processDefinition.RetrieveInputVariables())
                .Where(variable => variable.DataType.Classification.HasAnyFlag(TypeDefinitionClassification.List | TypeDefinitionClassification.Entity, TypeDefinitionClassification.List | TypeDefinitionClassification.QueryService) || variable.SendUiParameters)
                .Select(variable => variable.DataType.InnerTypeDefinition));

            // Iterates a snapshot, because adding to the HashSet while enumerating it would throw.
            foreach (var definition in types.ToList())
            {
                // Walks the base chain up to its root. For type C deriving from B deriving from A,
                // the set gains B and A; the HashSet drops repeats shared by several types.
                for (var baseType = definition.BaseTypeDefinition; baseType != null; baseType = baseType.BaseTypeDefinition)
                {
                    types.Add(baseType);
                }
            }

            return types;
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding all types that are used as inputs to a view process");
            throw;
        }
    }

    /// <summary>
    /// Forwards with a null name; the other overload does the caching and registration.
    /// </summary>
    public IProcessDefinition CreateMissingProcess(Identifier missingModelId, LibraryDco libraryDco, IPropertiesProviderModelDefinition ownerModel)
    {
        try
        {
            return CreateMissingProcess(null, missingModelId, libraryDco, ownerModel);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "creating missing process for ID [{0}]", missingModelId);
            throw;
        }
    }

    public IProcessDefinition CreateMissingProcess(string processName, Identifier missingModelId, LibraryDco libraryDco, IPropertiesProviderModelDefinition ownerModel)
    {
        try
        {
            // GetOrAdd returns the cached placeholder for an ID seen before. Otherwise the factory
            // builds one with the next slot number and registers it under the current project's
            // context, not a caller-supplied one.
            return _missingProcessDefinitions
                .GetOrAdd(missingModelId, currentModelId =>
                {
                    var processDefinition = new MissingProcessDefinition(currentModelId, libraryDco, ownerModel, GetVariableSlot());
                    ModelDefinitions.Add(processDefinition.Id, processDefinition, ProjectDefinition.Current.Context);
                    return processDefinition;
                });
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "creating missing process for ID [{0}]", missingModelId);
            throw;
        }
    }

    /// <summary>
    /// Placeholders are removed and the slot counter is reset before the base clears the remaining
    /// definitions.
    /// </summary>
    public override void RemoveAllDefinitions()
    {
        try
        {
            ClearState();
            base.RemoveAllDefinitions();
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "removing all model definitions");
            throw;
        }
    }

    /// <summary>
    /// After the base handling, the change is also reported to the service for the owner's model
    /// type, so the owner is treated as modified too. A model that is not an IProcessDefinition
    /// fails the cast with an InvalidCastException.
    /// </summary>
    public override void OnModelModified(IModelDefinition updatedModel)
    {
        try
        {
            base.OnModelModified(updatedModel);

            var processDefinition = (IProcessDefinition)updatedModel;
            var owner = processDefinition.Owner;

            ModelDefinitionServicesUtil.ForModelType(owner.ModelType, service => service.OnModelModified(owner));
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "handing modified model [{0}]", updatedModel);
            throw;
        }
    }

    /// <summary>
    /// The serializer checks the model definition XML to determine whether the model
    /// is a correction process, and retrieves the forward process definition ID from it.
    /// </summary>
    public bool IsCorrectionProcess(ModelDefinitionDco modelDefinitionDco, out Identifier forwardProcessId)
    {
        try
        {
            return _processDefinitionXmlSerializer.IsCorrectionProcess(modelDefinitionDco.ModelDefinitionXml, out forwardProcessId);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "determining whether [{0}] represents a correction process", modelDefinitionDco);
            throw;
        }
    }

    /// <summary>
    /// Resolves the owner of a serialized process. A null DCO gives a null owner and a null ID. For
    /// a correction process, the owner is taken from its forward process, which must already be
    /// loaded. For any other process, the serializer reads the owner from the XML.
    /// </summary>
    public IPropertiesProviderModelDefinition FindOwner(ModelDefinitionDco modelDefinitionDco, out Identifier ownerId)
    {
        try
        {
            Entity.IPropertiesProviderModelDefinition owner = null;
            ownerId = null;

            if (modelDefinitionDco is null)
                return owner;

            if (IsCorrectionProcess(modelDefinitionDco, out var forwardProcessId))
            {
                // If the forward process is not among the loaded definitions, the method falls
                // through and returns null with ownerId still null.
                if (ModelDefinitions.TryGetValue(forwardProcessId, out var process))
                {
                    // ownerId is set only when the owner exists, so a forward process without an
                    // owner returns null for both.
                    if (process.Owner != null)
                        ownerId = process.Owner.Id;

                    return process.Owner;
                }
            }
            else
            {
                owner = _processDefinitionXmlSerializer.RetrieveOwnerModelDefinition(modelDefinitionDco.ModelDefinitionXml, out ownerId);
            }

            return owner;
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding owner for model [{0}]", modelDefinitionDco);
            throw;
        }
    }

    public IEnumerable<IProcessDefinition> FindGrpcServiceEndpoints(IOperatingContext operatingContext)
    {
        try
        {
            // The filter is lazy; it runs when the caller enumerates, so it sees the definitions
            // present at that moment.
            return RetrieveDefinitions(operatingContext).Where(process => process.IsGrpcServiceEndpoint);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "getting service endpoints");
            throw;
        }
    }

    public IEnumerable<IProcessDefinition> FindRestServiceEndpoints(IOperatingContext operatingContext)
    {
        try
        {
            return RetrieveDefinitions(operatingContext).Where(process => process.RestServiceEndpointDefinition != null);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "getting service endpoints");
            throw;
        }
    }
    
    public IEnumerable<IProcessDefinition> FindDirectDescendants(IProcessDefinition baseProcess, IOperatingContext operatingContext)
    {
        try
        {
            return FindDirectDescendants(baseProcess, operatingContext, false);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding direct descendants of process [{0}]", baseProcess);
            throw;
        }
    }

    /// <summary>
    /// Matches definitions whose immediate base is baseProcess, plus baseProcess itself when
    /// inclusive is true. Grandchildren are not matched. Matching is by ID, not by instance.
    /// </summary>
    public IEnumerable<IProcessDefinition> FindDirectDescendants(IProcessDefinition baseProcess, IOperatingContext operatingContext, bool inclusive)
    {
        try
        {
            return RetrieveDefinitions(operatingContext)
            .Where(definition => (inclusive
                                && definition.Id == baseProcess.Id)
                              || (definition.BaseProcessDefinition != null
                                && definition.BaseProcessDefinition.Id == baseProcess.Id));
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding direct descendants of process [{0}] [inclusive: [{1}]]", baseProcess, inclusive);
            throw;
        }
    }

    public IEnumerable<IProcessDefinition> FindDescendants(IProcessDefinition baseProcess, IOperatingContext operatingContext)
    {
        try
        {
            return FindDescendants(baseProcess, operatingContext, false);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding descendants of process [{0}]", baseProcess);
            throw;
        }
    }

    /// <summary>
    /// Depth-first collection: all direct children first, then each child's subtree in turn. If A
    /// has children B and C and B has child D, the result is B, C, D, or A, B, C, D when inclusive
    /// is true.
    /// </summary>
    public IEnumerable<IProcessDefinition> FindDescendants(IProcessDefinition baseProcess, IOperatingContext operatingContext, bool inclusive)
    {
        try
        {
            var descendants = new List<IProcessDefinition>();

            if (inclusive)
                descendants.Add(baseProcess);

            // Materialized once, because the list is both appended and iterated for recursion.
            var directDescendants = FindDirectDescendants(baseProcess, operatingContext, false).ToList();
            descendants.AddRange(directDescendants);

            foreach (var directDescendant in directDescendants)
            {
                // Recursive calls pass false, so each child appears only once, from its parent's
                // direct list.
                descendants.AddRange(FindDescendants(directDescendant, operatingContext, false));
            }

            return descendants;
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding descendants of process [{0}] [inclusive: [{1}]]", baseProcess, inclusive);
            throw;
        }
    }

    public bool HasGrpcServiceEndpoints(IOperatingContext operatingContext)
    {
        try
        {
            // Any() below is what runs the lazy endpoint query.
            var endpoints = FindGrpcServiceEndpoints(operatingContext);

            if (endpoints is null)
                return false;

            if (endpoints.Any())
                return true;

            return false;
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "determining if gRPC service endpoints exist");
            throw;
        }
    }

    public bool HasRestServiceEndpoints(IOperatingContext operatingContext)
    {
        try
        {
            var endpoints = FindRestServiceEndpoints(operatingContext);

            if (endpoints is null)
                return false;

            if (endpoints.Any())
                return true;

            return false;
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "determining if rest service endpoints exist");
            throw;
        }
    }

    /// <summary>
    /// Saves either an update or a new process. For an update, the stored instance absorbs the
    /// incoming one, is persisted, and its descendants are refreshed. For a new process, the
    /// incoming instance itself is persisted and registered.
    /// </summary>
    public override void Save(IProcessDefinition modelDefinition, IOperatingContext operatingContext)
    {
        try
        {
            Guard.NullArgument(modelDefinition, nameof(modelDefinition));
            // Immutable definitions may not be saved. New ones are made immutable in
            // AddLocalModel, after their save.
            Guard.State(modelDefinition.IsImmutable, "process definition is immutable.");

            // The stored instance, if one exists, decides between update and create.
            var processDefinition = FindById(modelDefinition.Id);

            var currentName = default(string);
            var isUpdate = false;
            var processesToSave = new List<IProcessDefinition>();

            if (processDefinition != null)
            {
                isUpdate = true;
                // Descendants and the redo process are cloned before UpdateFrom runs, so
                // PostSaveUpdate can push these snapshots back through UpdateProcessDefinitions
                // after the base has changed.
                var descendants = FindDescendants(modelDefinition, operatingContext).ToList();
                var redoProcess = GetCurrentCorrectionProcess(modelDefinition, operatingContext);

                if (redoProcess != null)
                    descendants.Add(redoProcess);

                processesToSave.AddRange(descendants.Select(descendant => (IProcessDefinition)descendant.Clone()));

                // Capture the current name that might be overwritten as part of the update
                currentName = processDefinition.Name;

                // Merges into the stored instance, so callers holding that instance see the
                // update, and the persisted object is that instance.
                processDefinition.UpdateFrom(modelDefinition, operatingContext);
            }
            else
            {
                processDefinition = modelDefinition;
            }

            Persist(processDefinition);

            if (isUpdate)
            {
                // Must run before the events, so handlers see the refreshed lookup, timestamps and
                // descendants.
                PostSaveUpdate(processDefinition, processesToSave, operatingContext);

                BehaviorUpdatedEvent.PublishEvent(new BehaviorUpdatedEventData(processDefinition));

                // Rename detection compares against the name captured before UpdateFrom.
                if (currentName != processDefinition.Name)
                {
                    // Finds the owner's process property that points at this definition. It is
                    // null if none does, and the event still carries the old and new names.
                    var existingProcess = processDefinition.Owner.ProcessProperties.FirstOrDefault(currentProcessProperty => object.Equals(currentProcessProperty.ProcessDefinition, processDefinition));
                    BehaviorRenamedEvent.PublishEvent(new BehaviorRenamedEventData(
                        existingProcess,
                        currentName,
                        processDefinition.Name));
                }
            }
            else
            {
                // The new definition is registered and becomes immutable here, after its first
                // persist.
                PostSaveCreate(processDefinition, operatingContext);

                BehaviorAddedEvent.PublishEvent(new BehaviorAddedEventData(processDefinition));
            }
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "saving process [{0}]", modelDefinition);
            throw;
        }
    }

    /// <summary>
    /// The base removal happens first, then the owner's timestamps are stamped so readers see the
    /// change, then the deletion event is published. A model that is not an IProcessDefinition
    /// fails the cast.
    /// </summary>
    public override void Delete(IModelDefinition modelDefinition, IOperatingContext operatingContext)
    {
        try
        {
            var processModel = (IProcessDefinition)modelDefinition;

            base.Delete(processModel, operatingContext);

            UpdateOwnerTimestampLookup(processModel, operatingContext);

            BehaviorDeletedEvent.PublishEvent(new BehaviorDeletedEventData(processModel));
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "deleting process [{0}]", modelDefinition);
            throw;
        }
    }

    /// <summary>
    /// This method loads the model definitions for processes (need the actual process definitions
    /// in order to retrieve signatures, owners), performing a dependency load.
    /// </summary>
    /// <param name="modelDefinitionDcos">The model definitions to load</param>
    /// <param name="operatingContext">The context for the models</param>
    public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
    {
        try
        {
            // Retrieve all unique model identifiers
            var specifiedModelIds = new HashSet<Identifier>(modelDefinitionDcos.Select(modelDefinitionDco => modelDefinitionDco.Id));

            // The distinct libraries of the DCOs go into the load context along with the IDs.
            var libraryDcoLookup = modelDefinitionDcos.Select(modelDefinitionDco => modelDefinitionDco.Library).ToHashSet();
            var serializationContext = new ModelLoadContext(specifiedModelIds, libraryDcoLookup);

            // PerformDependencyLoad decides the order in which DCOs reach the callback. The
            // callback deserializes each DCO and registers the result under the caller's context.
            PerformDependencyLoad(modelDefinitionDcos, _processDefinitionXmlSerializer, currentModelDefinition =>
            {
                // Deserialize the model and add to the model manager's model definitions
                var modelDefinition = _processDefinitionXmlSerializer.Deserialize(currentModelDefinition.ModelDefinitionXml, currentModelDefinition.Library, serializationContext);

                // A null deserialization result is skipped and not registered.
                if (modelDefinition != null)
                {
                    ModelDefinitions.Add(modelDefinition.Id, modelDefinition, operatingContext);
                }
            });
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "loading processes");
            throw;
        }
    }

    /// <summary>
    /// Persists an already built set of processes, resolving each one's persistence path up front.
    /// </summary>
    public void SaveProcessGraph(IEnumerable<IProcessDefinition> processGraph, IProjectDefinition projectDefinition, IOperatingContext operatingContext)
    {
        try
        {
            // Reuses the sequence when it is already a list, so it is not enumerated twice.
            var processes = processGraph as IList<IProcessDefinition> ?? processGraph.ToList();
            // ToDictionary throws ArgumentException if the same process appears twice in the
            // graph.
            var filePathLookup = processes.ToDictionary(process => process, process => process.PersistencePathDetails.GetPersistencePath());

            SaveProcessDefinitions(processes, filePathLookup, operatingContext);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "saving process graph for project [{0}]", projectDefinition);
            throw;
        }
    }

    /// <summary>
    /// Serializes the definition to XML and hands it, with its persistence path, to the base
    /// Persist overload.
    /// </summary>
    public override void Persist(IProcessDefinition processDefinition)
    {
        try
        {
            Persist(_processDefinitionXmlSerializer.Serialize(processDefinition), processDefinition.PersistencePathDetails.GetPersistencePath());
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "persisting [{0}]", processDefinition);
            throw;
        }
    }

    /// <summary>
    /// Given a root process definition, find all definitions whose end behavior have been overriden from the specified root
    /// </summary>
    /// <param name="rootProcessDefinition">The root process</param>
    /// <param name="operatingContext">the operating context</param>
    /// <returns>A list of processes that implement the end behavior of the root definition passed as a parameter</returns>
    public IEnumerable<IProcessDefinition> FindProcessImplementations(IProcessDefinition rootProcessDefinition, IOperatingContext operatingContext)
    {
        try
        {
            var definitions = FindDescendants(rootProcessDefinition, operatingContext, true);

            // A behavior counts as an override when it points at this process, is not a signature
            // provider, and is implemented locally.
            bool PredicateOverrides(IProcessDefinition process, ProcessEntityDefinitionProperty behavior) =>
                behavior.ProcessDefinition.Equals(process)
                && !behavior.IsSignatureProvider
                && behavior.IsLocalImplementation;

            var filteredDefinitions = new List<IProcessDefinition>();
            var processes = definitions.ToList();

            // For each process in the root's inclusive descendant list, the service for its
            // owner's model type is searched for the first model holding an overriding behavior.
            // The definition that behavior points at is collected. Processes with no such owner
            // are left out.
            foreach (var definition in processes)
            {
                var owner = default(IPropertiesProviderModelDefinition);

                // owner stays null if ForModelType does not run the callback or no model matches.
                ModelDefinitionServicesUtil.ForModelType(definition.Owner.ModelType, service => owner = service.RetrieveDefinitions(operatingContext).FirstOrDefault(model => ((IPropertiesProviderModelDefinition)model).ProcessProperties.Any(behavior => PredicateOverrides(definition, behavior))) as IPropertiesProviderModelDefinition);

                if (owner != null)
                {
                    // First cannot fail here, because the owner was chosen for having at least one
                    // matching behavior.
                    var foundBehavior = owner.ProcessProperties.First(behavior => PredicateOverrides(definition, behavior));
                    filteredDefinitions.Add(foundBehavior.ProcessDefinition);
                }
            }

            return filteredDefinitions;
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding implementations of process [{0}]", rootProcessDefinition);
            throw;
        }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Returns the first correction process of type Redo whose forward process has this ID, or null
    /// if there is none.
    /// </summary>
    private ICorrectionProcessDefinition GetCurrentCorrectionProcess(IProcessDefinition processDefinition, IOperatingContext operatingContext)
    {
        try
        {
            // Retrieve the currently saved redo process (could be substitute or decision... generically named Redo)
            return RetrieveDefinitions(operatingContext).OfType<ICorrectionProcessDefinition>().FirstOrDefault(process => process.ForwardProcessDefinition.Id == processDefinition.Id
                                             && process.CorrectionType == CorrectionType.Redo);
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "finding redo process for process [{0}]", processDefinition);
            throw;
        }
    }

    /// <summary>
    /// First merges each process into its stored instance and re-registers it. Then it persists
    /// each one, stamps its owner's timestamps, and publishes an update per process.
    /// </summary>
    private void SaveProcessDefinitions(IEnumerable<IProcessDefinition> processDefinitions, Dictionary<IProcessDefinition, string> filePathCollection, IOperatingContext operatingContext)
    {
        try
        {
            Guard.NullArgument(processDefinitions, nameof(processDefinitions));
            Guard.NullArgument(filePathCollection, nameof(filePathCollection));
            var processesToSave = UpdateProcessDefinitions(processDefinitions, operatingContext);
            foreach (var process in processesToSave)
            {
                Guard.State(!filePathCollection.TryGetValue(process, out _), "File name must be provided");
                Persist(process);
                UpdateOwnerTimestampLookup(process, operatingContext);
                BehaviorUpdatedEvent.PublishEvent(new BehaviorUpdatedEventData(process));
            }
        }
        catch (Exception exception)
        {
            ExceptionLogger.LogException(exception, "saving process graph");
            throw;
        }
    }

    /// <summary>
    /// Re-registers the updated process and stamps its owner. Then it replays the cloned
    /// descendants and the redo process so they pick up the changed base. An empty or null list
    /// skips the replay.
    /// </summary>
    private void PostSaveUpdate(IProcessDefinition process, IList<IProcessDefinition> oldProcesses, IOperatingContext operatingContext)
    {
        UpdateLocalModel(process, operatingContext);
        UpdateOwnerTimestampLookup(process, operatingContext);
        if (!oldProcesses.IsNullOrEmpty())
        {
            UpdateProcessDefinitions(oldProcesses, operatingContext);
        }
    }

    private void PostSaveCreate(IProcessDefinition process, IOperatingContext operatingContext)
    {
        AddLocalModel(process, operatingContext);
        UpdateOwnerTimestampLookup(process, operatingContext);
    }

    /// <summary>
    /// Stamps one shared now value. For an inheritance-model owner, that value goes on every ID
    /// FindDescendants returns; otherwise it goes only on the owner's ID.
    /// </summary>
    private void UpdateOwnerTimestampLookup(IProcessDefinition process, IOperatingContext operatingContext)
    {
        var inheritanceModel = process.Owner as IInheritanceModel;
        // Taken before locking, so the write lock is held only for the dictionary writes.
        var now = GetNow();
        _processOwnerTimestampLocker.EnterWriteLock();

        try
        {
            if (inheritanceModel != null)
            {
                foreach (var descendant in inheritanceModel.FindDescendants(operatingContext))
                {
                    _processOwnerTimestampLookup[descendant.Id] = now;
                }
            }
            else
            {
                _processOwnerTimestampLookup[process.Owner.Id] = now;
            }
        }
        finally
        {
            _processOwnerTimestampLocker.ExitWriteLock();
        }
    }

    /// <summary>
    /// For each process, inherited variables are refreshed when it has a base or carries the Redo
    /// flag. It is then merged into the stored instance with the same ID, which is re-registered.
    /// The stored instances are returned, not the inputs.
    /// </summary>
    private IEnumerable<IProcessDefinition> UpdateProcessDefinitions(IEnumerable<IProcessDefinition> processDefinitions, IOperatingContext operatingContext)
    {
        var updatedDefinitions = new List<IProcessDefinition>();

        foreach (var processDefinition in processDefinitions)
        {
            // Only derived processes and redo processes inherit variables, so only they need a
            // refresh before the merge.
            if (processDefinition.BaseProcessDefinition != null || processDefinition.Classification.HasFlag(ProcessClassificationType.Redo))
            {
                processDefinition.RefreshInheritedVariables();
            }

            var currentProcessDefinition = FindById(processDefinition.Id);
            currentProcessDefinition.UpdateFrom(processDefinition, operatingContext);

            UpdateLocalModel(currentProcessDefinition, operatingContext);
            updatedDefinitions.Add(currentProcessDefinition);
        }

        return updatedDefinitions;
    }

    /// <summary>
    /// Removes the entry before adding it again, so the ID maps to this instance under the given
    /// context.
    /// </summary>
    private void UpdateLocalModel(IProcessDefinition processDefinition, IOperatingContext operatingContext)
    {
        ModelDefinitions.Remove(processDefinition.Id);
        ModelDefinitions.Add(processDefinition.Id, processDefinition, operatingContext);
    }

    private void AddLocalModel(IProcessDefinition processDefinition, IOperatingContext operatingContext)
    {
        ModelDefinitions.Add(processDefinition.Id, processDefinition, operatingContext);
        UpdateOwnerTimestampLookup(processDefinition, operatingContext);
        if (!processDefinition.IsImmutable)
        {
            processDefinition.IsImmutable = true;
        }
    }

    /// <summary>
    /// Restarts numbering, so the next placeholder after a reset gets slot 0.
    /// </summary>
    private void ResetVariableSlot()
    {
        lock(_variableSlotLockObject)
        {
            _variableSlot = 0;
        }
    }

    /// <summary>
    /// Post-increment under the lock: the first call returns 0 and the second returns 1, and two
    /// threads never receive the same number.
    /// </summary>
    private int GetVariableSlot()
    {
        int variableSlot;
        lock(_variableSlotLockObject)
        {
            variableSlot = _variableSlot++;
        }
        return variableSlot;
    }

    /// <summary>
    /// Removes each placeholder from the registered definitions before the cache is emptied.
    /// Clearing first would lose the references needed for removal.
    /// </summary>
    private void ClearState()
    {
        foreach (var missingProcessDefinition in _missingProcessDefinitions.Values)
        {
            RemoveDefinition(missingProcessDefinition);
        }

        ResetVariableSlot();
        _missingProcessDefinitions.Clear();
    }

    /// <summary>
    /// Local clock time in 100-nanosecond ticks. Values are only compared with each other.
    /// </summary>
    private long GetNow()
    {
        return DateTime.Now.Ticks;
    }

    /// <summary>
    /// Empties the owner timestamp lookup under its write lock, through LockedWrite.
    /// </summary>
    private void WriteLock()
    {
        _processOwnerTimestampLocker.LockedWrite(() => _processOwnerTimestampLookup.Clear());
    }

    /// <summary>
    /// Guards against looping forever on an unresolvable dependency. On a DCO's first failure, it
    /// records how many DCOs remain queued. On a later failure with the same count, the queue has
    /// not shrunk since, so nothing can satisfy the dependency and MissingDependencyException is
    /// thrown. With 5 queued, then 4, then 4 again, the third failure throws.
    /// </summary>
    private void HandleUnprocessedDependency(UnprocessedDependencyEventArgs args, Dictionary<ModelDefinitionDco, int> recordedAttempts, ModelDefinitionDco currentModelDefinition, Queue<ModelDefinitionDco> remainingModelDefinitionDcos)
    {
        if (!recordedAttempts.ContainsKey(currentModelDefinition))
        {
            recordedAttempts.Add(currentModelDefinition, remainingModelDefinitionDcos.Count);
        }
        else
        {
            if (recordedAttempts[currentModelDefinition] == remainingModelDefinitionDcos.Count)
            {
                throw new MissingDependencyException($"Error Processing {args.Name}. Cannot find process with ID: {args.Dependency}");
            }
            recordedAttempts[currentModelDefinition] = remainingModelDefinitionDcos.Count;
        }
    }

    /// <summary>
    /// A diagnostics change for a known process resets the update timestamp of that process's
    /// library. An unknown process ID is ignored.
    /// </summary>
    private void OnDiagnosticsStatusChanged(ProcessDiagnosticsStatusChangedEventData eventData)
    {
        var processDefinition = FindById(eventData.ProcessId);
        if (processDefinition != null)
        {
            ResetLastUpdateTimestampForLibrary(processDefinition.LibraryDefinition);
        }
    }
    #endregion
}

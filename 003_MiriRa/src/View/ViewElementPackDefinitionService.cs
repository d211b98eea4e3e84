namespace MiriRa.View;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Events;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Dal.Interface.DataCarrier;
using Renravel.Dal.Interface.DataCarrier.Project;
using MiriRa.BoundedContext;
using MiriRa.Change;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Events;
using MiriRa.Project;
using Task = System.Threading.Tasks.Task;

[Singleton]
public class ViewElementPackDefinitionService : ViewElementContainerDefinitionService<IViewElementPackDefinition>, IViewElementPackDefinitionService
{
    private readonly object @lock = new object();
    private int definitionsCount;
    private readonly ConcurrentDictionary<Identifier, IViewElementPackDefinition> modelMissingDefinitions;
    private readonly IViewElementPackDefinitionXmlSerializer viewElementPackDefinitionXmlSerializer;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ViewElementPackDefinitionService(IViewElementPackDefinitionXmlSerializer viewElementPackDefinitionXmlSerializer)
    {
        this.viewElementPackDefinitionXmlSerializer = viewElementPackDefinitionXmlSerializer;

        this.modelMissingDefinitions = new ConcurrentDictionary<Identifier, IViewElementPackDefinition>();
        
        ProjectLoadBeginEvent.SubscribeUsing(this.OnProjectLoadBegin);
    }

    /// <summary>
    /// Gets the current service.
    /// </summary>
    public static IViewElementPackDefinitionService Current
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        [DebuggerStepThrough]
        get { return ServiceFactory.Current.GetSingleton<IViewElementPackDefinitionService>(); }
    }

    /// <summary>
    /// Gets the model type.
    /// </summary>
    public override ModelType ModelType
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get { return ModelType.ViewElementPack; }
    }

    /// <summary>
    /// Removes all model definitions.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void RemoveAllDefinitions()
    {
        try
        {
            this.ResetViewElementPackDefinitionCache();
            base.RemoveAllDefinitions();
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "removing all model definitions");
            throw;
        }
    }

    /// <summary>
    /// Loads the model definitions.
    /// </summary>
    /// <param name="modelDefinitionDcos">A list of model definition data carrier objects to load.</param>
    /// <param name="operatingContext">The operating context.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
    {
        try
        {
            // Each thread shares the same load context.
            var definitionIds = new HashSet<Identifier>(modelDefinitionDcos.Select(modelDefinitionDco => modelDefinitionDco.Id));
            // Each distinct library is kept once, so the load context knows the full set of
            // identifiers and libraries being loaded before any single definition is deserialized.
            var libraryDcos = modelDefinitionDcos.Select(modelDefinitionDco => modelDefinitionDco.Library).ToHashSet();
            var loadContext = new ModelLoadContext(definitionIds, libraryDcos);

            // The deserializer receives ModelDefinitions as it fills up, so definitions loaded
            // earlier by the dependency load can be resolved by later ones. A null result is
            // skipped rather than added.
            this.PerformDependencyLoad(modelDefinitionDcos, this.viewElementPackDefinitionXmlSerializer, currentModelDefinition =>
            {
                var modelDefinition = this.viewElementPackDefinitionXmlSerializer.Deserialize(currentModelDefinition.ModelDefinitionXml, this.ModelDefinitions, currentModelDefinition.Library, loadContext);
                if (modelDefinition != null)
                {
                    this.ModelDefinitions.Add(modelDefinition.Id, modelDefinition, operatingContext);
                }
            });
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "loading view definitions");
            throw;
        }
    }

    /// <summary>
    /// Persist the Model.
    /// </summary>
    /// <param name="modelToPersist">The view element pack to persist.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Persist(IViewElementPackDefinition modelToPersist)
    {
        try
        {
            // The serialized pack is written to the path taken from the pack's own persistence
            // details.
            this.Persist(this.viewElementPackDefinitionXmlSerializer.Serialize(modelToPersist), modelToPersist.PersistencePathDetails.GetPersistencePath());
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "persisting view [{0}]", modelToPersist);
            throw;
        }
    }

    /// <summary>
    /// Indicates if a specified view element pack is modified against it's counterpart in the system.
    /// </summary>
    /// <param name="updatedViewElementPackDefinition">The view element pack to evaluate.</param>
    /// <returns>True if the definition is modified.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsViewElementPackModified(IViewElementPackDefinition updatedViewElementPackDefinition)
    {
        try
        {
            // A pack with no stored counterpart, such as a new one, counts as modified.
            var originalViewElementPackDefinition = this.FindById(updatedViewElementPackDefinition.Id);
            
            if (originalViewElementPackDefinition != null)
            {
                var updatedXml = this.viewElementPackDefinitionXmlSerializer.Serialize(updatedViewElementPackDefinition);
                var originalXml = this.viewElementPackDefinitionXmlSerializer.Serialize(originalViewElementPackDefinition);

                // The comparison is structural over the serialized XML, so any difference that the
                // serializer writes out counts as a change, and anything it does not write out is
                // ignored.
                return !XNode.DeepEquals(updatedXml, originalXml);
            }

            return true;
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "checking if original element pack is modified [{0}]", updatedViewElementPackDefinition);
            throw;
        }
    }

    /// <summary>
    /// Creates a missing entity for the specified missing understanding model identifier.
    /// </summary>
    /// <param name="missingModelId">The missing entity ID.</param>
    /// <param name="libraryDco">The library DCO.</param>
    /// <param name="baseModelDefinition">The base model definition.</param>
    /// <returns>An <see cref="IViewElementPackDefinition"/> instance relating to the missing entity, or null if one could not be created.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IViewElementPackDefinition? CreateMissingElementPack(Identifier missingModelId, LibraryDco libraryDco, IModelDefinition baseModelDefinition)
    {
        try
        {
            return this.modelMissingDefinitions.GetOrAdd(missingModelId, currentModelId =>
            {
                var missingViewElementPackDefinition = new MissingViewElementPackDefinition(currentModelId, libraryDco, this.GetNextDefinitionCount());
                this.ModelDefinitions.Add(missingViewElementPackDefinition.Id, missingViewElementPackDefinition, ProjectDefinition.Current.Context);
                
                if (!missingViewElementPackDefinition.IsImmutable)
                {
                    missingViewElementPackDefinition.IsImmutable = true;
                }

                return missingViewElementPackDefinition;
            });
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "creating missing entity for ID [{0}]", missingModelId);
            throw;
        }
    }

    /// <summary>
    /// Gets all the definitions that extend the specified <see cref="IViewElementPackDefinition"/> definition.
    /// </summary>
    /// <param name="viewElementPackDefinition">A <see cref="IViewElementPackDefinition"/> definition.</param>
    /// <param name="operatingContext">The operating context.</param>
    /// <returns>A list of all the definitions.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerable<IViewElementPackDefinition> FindExtensions(IViewElementPackDefinition viewElementPackDefinition, IOperatingContext operatingContext)
    {
        try
        {
            // The result always starts with the given pack, followed by each pack that extends the
            // one before it, so a pack with no extensions yields a list of one.
            var extensions = new List<IViewElementPackDefinition> { viewElementPackDefinition };
            var currentViewElementPackDefinition = viewElementPackDefinition;

            while (currentViewElementPackDefinition != null)
            {
                // Only the first matching extension is followed at each step, so a branch where
                // two packs extend the same pack is not walked. A chain that loops back on itself
                // never ends.
                var extensionDefinition = this.RetrieveDefinitions(operatingContext).OfType<IExtendedViewElementPackDefinition>().FirstOrDefault(definition => definition.MergedFrom != null && definition.MergedFrom.Id == currentViewElementPackDefinition.Id);
                if (extensionDefinition == null)
                {
                    break;
                }

                extensions.Add(extensionDefinition);
                currentViewElementPackDefinition = extensionDefinition;
            }

            return extensions;
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "getting extensions for {0}", viewElementPackDefinition);
            throw;
        }
    }

    /// <summary>
    /// Determines the name of the element pack based on the dco.
    /// </summary>
    /// <param name="viewElementPackDefinitionDco">The view element pack DCO.</param>
    /// <returns>The name of the element pack definition.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetElementPackName(ModelDefinitionDco viewElementPackDefinitionDco)
    {
        try
        {
            var name = viewElementPackDefinitionDco.Name;

            // An extending pack may have no name of its own and takes the name of the pack it is
            // merged from. If that pack is not found, the empty name is returned.
            if (name.IsEmpty())
            {
                var mergeFromId = this.viewElementPackDefinitionXmlSerializer.GetMergedFromId(viewElementPackDefinitionDco);
                if (mergeFromId != null)
                {
                    var mergedFromViewElementPackDefinition = this.FindById(mergeFromId);
                    if (mergedFromViewElementPackDefinition != null)
                    {
                        name = mergedFromViewElementPackDefinition.Name;
                    }
                }
            }

            return name;
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "getting name for {0}", viewElementPackDefinitionDco);
            throw;
        }
    }

    /// <summary>
    /// Retrieve the view element packs in dependency order
    /// </summary>
    /// <param name="elementPacks">A list of element packs</param>
    /// <returns>A list of element packs in dependency order</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IList<IViewElementPackDefinition> RetrieveElementPacksInDependencyOrder(IEnumerable<IViewElementPackDefinition> elementPacks)
    {
        try
        {
            var dependencies = this.CollectDependencies(elementPacks);

            // An ordered set keeps insertion order, which is the dependency order returned, and
            // ignores a pack added twice.
            var orderedElementPacks = new OrderedHashSet<IViewElementPackDefinition>();
            // Kahn-style ordering by re-queueing: a pack whose dependencies are not all placed yet
            // goes to the back of the queue. The loop ends only if every dependency of every key
            // can itself be placed, so a dependency cycle, or a dependency that is not also a key
            // of the dependency map, keeps re-queueing packs forever.
            var elementPackDependencyQueue = new Queue<IViewElementPackDefinition>(dependencies.Keys);

            while (elementPackDependencyQueue.Count > 0)
            {
                var addToOrderedList = true;
                var elementPack = elementPackDependencyQueue.Dequeue();
                // Example: with A depending on B and the queue holding A then B, A is re-queued, B
                // is added, then A is added, giving B, A.
                var elementPackDependencies = dependencies[elementPack];

                if (elementPackDependencies.IsNotEmpty())
                {
                    // If any dependency has not been added to the ordered list, add it to the end of the queue.
                    if (elementPackDependencies.Any(dependency => !orderedElementPacks.Contains(dependency)))
                    {
                        addToOrderedList = false;
                    }
                }

                if (addToOrderedList)
                {
                    orderedElementPacks.Add(elementPack);
                }
                else
                {
                    elementPackDependencyQueue.Enqueue(elementPack);
                }
            }

            return orderedElementPacks.ToList();
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "retrieving element packs in dependency order");
            throw;
        }
    }

    /// <summary>
    /// Logs a change to the service.
    /// </summary>
    /// <param name="originalDefinition">The original definition.</param>
    /// <param name="changedDefinition">The changed definition.</param>
    /// <param name="operatingContext">The operating context.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void LogChange(IViewElementPackDefinition originalDefinition, IViewElementPackDefinition changedDefinition, IOperatingContext operatingContext)
    {
        // History is recorded only for design projects; other project types drop the change.
        if (ProjectDefinition.Current.ProjectType == ProjectType.Design)
        {
            ChangeHistoryService.Current.LogChange(originalDefinition, changedDefinition, operatingContext);
        }
    }

    /// <summary>
    /// Collects the translation keys.
    /// </summary>
    /// <param name="viewElementPackDefinition">The view element pack definition.</param>
    /// <param name="translationKeys">The translation keys.</param>
    /// <param name="fieldEditorCache">The field editor cache.</param>
    /// <param name="operatingContext">The operating context.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    protected override void CollectTranslationKeys(IViewElementPackDefinition viewElementPackDefinition, ConcurrentBag<string> translationKeys, ConcurrentDictionary<string, IViewFieldEditorPropertyMapper> fieldEditorCache, IOperatingContext operatingContext)
    {
        try
        {
            // Call base collect.
            base.CollectTranslationKeys(viewElementPackDefinition, translationKeys, fieldEditorCache, operatingContext);

            // Keys declared on the pack's own properties are added after the inherited base keys.
            // ConcurrentBag keeps duplicates, so the same key can appear more than once.
            foreach (var translationKey in viewElementPackDefinition.ViewElementPackDefinitionProperties.TranslationKeys)
            {
                translationKeys.Add(translationKey);
            }

            // Only diagram nodes that provide field values carry translation keys, so other node
            // types are skipped.
            foreach (var viewElementDefinition in viewElementPackDefinition.ViewDiagramModel.ViewDiagramNodes.OfType<IViewElementFieldValueProvider>())
            {
                this.ExtractTranslationKeys(viewElementDefinition, translationKeys, fieldEditorCache);
            }
        }
        catch (Exception ex)
        {
            ExceptionLogger.LogException(ex, "collecting translation keys from the view [{0}]", viewElementPackDefinition);
            throw;
        }
    }

    /// <summary>
    /// Gets the next count for the definitions.
    /// </summary>
    /// <returns>The next definitions count.</returns>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private int GetNextDefinitionCount()
    {
        lock (this.@lock)
        {
            return this.definitionsCount++;
        }
    }

    /// <summary>
    /// Resets the cache.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ResetViewElementPackDefinitionCache()
    {
        foreach (var missingModelDefinition in this.modelMissingDefinitions.Values)
        {
            this.RemoveDefinition(missingModelDefinition);
        }

        this.modelMissingDefinitions.Clear();
        this.ResetDefinitionsCount();
    }

    /// <summary>
    /// Resets the definitions count.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ResetDefinitionsCount()
    {
        lock (this.@lock)
        {
            this.definitionsCount = 0;
        }
    }

    /// <summary>
    /// Raised when the project load is about to begin.
    /// </summary>
    /// <param name="_">The load event data.</param>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnProjectLoadBegin(ProjectLoadBeginEventData _)
    {
        this.ResetViewElementPackDefinitionCache();
    }
}

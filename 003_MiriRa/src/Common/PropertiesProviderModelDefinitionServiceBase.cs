/*
 * Base for model definition services whose definitions carry process properties, adding
 * duplicate-name detection, version-control availability checks and cached translation-key
 * extraction for those processes. An availability check expands a process into a graph through the
 * overridable RetrieveProcessGraph, which by default holds only the process itself, and asks
 * ProjectLocationService for the status of each member. Translation keys are gathered by visiting
 * each node of a process diagram. They are cached per process id with a timestamp, so later calls
 * reuse them until RetrieveLastUpdateTimestampForModel reports a newer value.
 */
namespace MiriRa.Common
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    using Renravel.Common;
    using Renravel.Common.Identifiers;
    using Renravel.Dal.Interface;
    using MiriRa.BoundedContext;
    using MiriRa.Entity;
    using MiriRa.Localization;
    using MiriRa.Process;
    using MiriRa.Project;

    public abstract class PropertiesProviderModelDefinitionServiceBase<TModelDefinition> :
        ModelDefinitionServiceBase<TModelDefinition>,
        IPropertiesProviderModelDefinitionServiceBase<TModelDefinition>
        where TModelDefinition : class, IPropertiesProviderModelDefinition
    {
        /// <summary>
        /// Per-instance cache keyed by process definition id. Item1 is the timestamp recorded when
        /// the keys were extracted, and Item2 holds the extracted keys. ConcurrentDictionary lets
        /// concurrent extraction calls read and replace entries.
        /// </summary>
        private readonly ConcurrentDictionary<Identifier, Tuple<long, List<string>>> translationKeysCache =
            new ConcurrentDictionary<Identifier, Tuple<long, List<string>>>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual bool IsDuplicateProcess(IProcessDefinition processDefinition, IOperatingContext operatingContext)
        {
            try
            {
                var owner = processDefinition.Owner;
                var rootProcessDefinition = processDefinition.FindRootProcess();
                // A duplicate is another process property whose Id differs from the root process's
                // Id but whose Name matches this process's Name. For example, properties (Id 1,
                // "A") and (Id 2, "A"), with root Id 1 and name "A", give true through Id 2.
                return owner.ProcessProperties.Any(
                    behavior => behavior.Id != rootProcessDefinition.Id
                                && behavior.Name == processDefinition.Name);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "checking whether the process [{0}] is a duplicate", processDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsProcessGraphAvailable(ProcessEntityDefinitionProperty processProperty, IOperatingContext operatingContext, IProjectDefinition projectDefinition)
        {
            try
            {
                var processDefinitions = RetrieveProcessGraph(processProperty.ProcessDefinition, operatingContext);
                var locationStatuses = ProjectLocationService.Current.GetVersionControlStatuses(projectDefinition, processDefinitions);
                // Every process in the graph must report an available status. An empty status
                // collection yields true, because All holds vacuously.
                return locationStatuses.All(status => status.Value.IsAvailable());
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "determines if the process graph can be modified for [{0}]", processProperty);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual IList<IProcessDefinition> RetrieveProcessGraph(IProcessDefinition processDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Overrides can widen the graph; the default graph is the single given process.
                return new List<IProcessDefinition>(0) { processDefinition };
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving process graph for [{0}]", processDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void ExtractProcessTranslationKeys(
            TModelDefinition modelDefinition,
            ConcurrentBag<string> translationKeys,
            IOperatingContext operatingContext)
        {
            var processProperties = modelDefinition.ProcessProperties;
            foreach (var processProperty in processProperties)
            {
                var processDefinition = processProperty.ProcessDefinition;
                // Processes outside the operating context contribute no keys and leave their cache
                // entry untouched.
                if (!processDefinition.IsInContext(operatingContext))
                {
                    continue;
                }

                Tuple<long, List<string>> entry;
                if (this.translationKeysCache.TryGetValue(processDefinition.Id, out entry))
                {
                    var timestamp = entry.Item1;
                    var cachedTranslationKeys = entry.Item2;
                    // The cached keys are reused when the stored timestamp is at least the model's
                    // current one. For example, stored 100 against current 100 reuses the keys,
                    // while stored 100 against current 120 re-extracts them.
                    if (timestamp >= RetrieveLastUpdateTimestampForModel(processDefinition))
                    {
                        foreach (var cachedTranslationKey in cachedTranslationKeys)
                        {
                            translationKeys.Add(cachedTranslationKey);
                        }

                        continue;
                    }
                }

                var processTranslationKeys = new List<string>();
                if (processDefinition.IsInContext(operatingContext) &&
                    processDefinition.RetrieveProcessModel() is ProcessDiagramModel diagram)
                {
                    var processNodes = diagram.ProcessNodes.OfType<IProcessNode>().ToList();
                    foreach (var processNode in processNodes)
                    {
                        // A fresh visitor for each node keeps each node's keys separate. Keys are
                        // appended without de-duplication, so repeated keys stay repeated.
                        var extractor = new ProcessTranslationKeyVisitor();
                        processNode.Accept(extractor);
                        if (extractor.TranslationKeys.IsNotEmpty())
                        {
                            foreach (var translationKey in extractor.TranslationKeys)
                            {
                                processTranslationKeys.Add(translationKey);
                            }
                        }
                    }
                }

                // Stores the keys, even an empty list when the model is not a ProcessDiagramModel,
                // so the next call can reuse them until the timestamp moves on.
                this.translationKeysCache[processDefinition.Id] = Tuple.Create(
                    RetrieveLastUpdateTimestampForModel(processDefinition),
                    processTranslationKeys);

                foreach (var processTranslationKey in processTranslationKeys)
                {
                    translationKeys.Add(processTranslationKey);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected VersionControlStatus GetVersionControlStatus(IModelDefinition modelDefinition, IProjectDefinition projectDefinition)
        {
            // The definition is cast to IEditableComponent, so a definition that does not
            // implement it throws InvalidCastException.
            return ProjectLocationService.Current.GetVersionControlStatusInfo(projectDefinition, (IEditableComponent)modelDefinition).VersionControlStatus;
        }
    }
}

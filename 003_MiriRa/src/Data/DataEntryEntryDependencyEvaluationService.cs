/*
 * Orders data entries so that referenced entries come before the entries that reference them,
 * except inside reference cycles. EvaluateInheritanceDependencies maps every input entry to the
 * entries its data values point at, whether by a single identifier, a list of identifiers or a
 * currency. It then widens each set until it also holds indirect references.
 * RetrieveDataEntriesInInheritanceOrder uses that map, cycling entries through a queue and placing
 * each one once its references are placed or lie in a cycle with it. GetDataEntryDependencies is a
 * separate recursive walk that collects the entries and owning definitions reachable from one
 * property value.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.Data
{
    [Singleton]
    public class DataEntryEntryDependencyEvaluationService : IDataEntryDependencyEvaluationService
    {
        /// <summary>
        /// Resolves the registered singleton on every access. The class has no fields, so the
        /// result of a call depends only on its arguments.
        /// </summary>
        public static IDataEntryDependencyEvaluationService Current =>
            ServiceFactory.Current.GetSingleton<IDataEntryDependencyEvaluationService>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IList<DataEntry> RetrieveDataEntriesInInheritanceOrder(IEnumerable<DataEntry> dataEntries)
        {
            try
            {
                var dataDependencyAnalysisResult = EvaluateInheritanceDependencies(dataEntries);

                var orderedDataEntries = new OrderedHashSet<DataEntry>();
                // The queue starts with every analysed entry, in whatever order the map enumerates
                // its keys. That order decides placement among entries that are ready at the same
                // time or that sit in a cycle.
                var enqueuedEntities = new Queue<DataEntry>(dataDependencyAnalysisResult.DependencyMap.Keys);

                // Example: A references B and B references C, so the map is A:{B,C}, B:{C}, C:{};
                // with the queue A,B,C, A and B are requeued, C is placed, A is requeued again,
                // then B and A are placed, giving C, B, A.
                while (enqueuedEntities.Count > 0)
                {
                    var allDependenciesFulfilled = true;
                    var currentEnqueuedEntity = enqueuedEntities.Dequeue();
                    // Every queued entry came from the map keys, so this lookup always finds a
                    // set.
                    var dependenciesOfCurrentEnqueuedEntity = dataDependencyAnalysisResult.DependencyMap[currentEnqueuedEntity];
                    if (dependenciesOfCurrentEnqueuedEntity.IsNotEmpty())
                    {
                        // Each dependency was found among the input entries and so has its own key
                        // in the map, which the cycle check below relies on.
                        foreach (var entityDefinition in dependenciesOfCurrentEnqueuedEntity)
                        {
                            // The dependency sets are already transitive, so checking direct
                            // membership in the ordered set is enough to know every referenced
                            // entry was placed. A dependency whose own set contains the current
                            // entry lies in a cycle with it and is not waited for.
                            if (!orderedDataEntries.Contains(entityDefinition)
                                && !dataDependencyAnalysisResult.DependencyMap[entityDefinition].Contains(currentEnqueuedEntity))
                            {
                                allDependenciesFulfilled = false;
                                break;
                            }
                        }
                    }

                    // An entry with an empty dependency set is placed the first time it is
                    // dequeued.
                    if (allDependenciesFulfilled)
                    {
                        orderedDataEntries.Add(currentEnqueuedEntity);
                    }
                    else
                    {
                        // A not-yet-ready entry goes to the back of the queue. Entries that
                        // reference each other in a cycle are placed in queue order.
                        enqueuedEntities.Enqueue(currentEnqueuedEntity);
                    }
                }

                // Entries are added to the set in placement order, and this list is built from
                // that set.
                return orderedDataEntries.ToList();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving data entries in dependency order");
                throw;
            }
        }

        /// <summary>
        /// Gets the list entity definition dependencies
        /// </summary>
        /// <param name="currentDataValue">The current data value.</param>
        /// <param name="currentProperty">The current property.</param>
        /// <param name="dataEntryDependencies">The entities.</param>
        /// <param name="ownerEntities">The owner entities.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetDataEntryDependencies(DataValue currentDataValue, EntityDefinitionProperty currentProperty, List<DataEntry> dataEntryDependencies, List<IEntityDefinition> ownerEntities)
        {
            try
            {
                // A property without a value contributes nothing. Recursive calls pass null when a
                // child entry has no value for a property.
                if (currentDataValue != null)
                {
                    if (currentDataValue.Value is Identifier id)
                    {
                        // The referenced entry is looked up among the data entries of the
                        // definition named by the property type, not in any caller-supplied set.
                        var owner = EntityDefinitionService.Current.FindById(currentProperty.PropertyTypeId);
                        var entry = owner.DataEntries.FirstOrDefault(dataEntry => dataEntry.Id == id);

                        // Unlike the list branch, a single referenced entry is not followed into
                        // its own child entity properties.
                        if (entry != null)
                        {
                            // Entries are appended even if they are already in the list, while
                            // owner definitions are added only once.
                            dataEntryDependencies.Add(entry);
                            if (!ownerEntities.Contains(owner))
                            {
                                ownerEntities.Add(owner);
                            }
                        }
                    }

                    else if (currentDataValue.Value is List<object> valuesList)
                    {
                        foreach (var value in valuesList)
                        {
                            if (value is Identifier listId)
                            {
                                var owner = EntityDefinitionService.Current.FindById(currentProperty.PropertyTypeId);
                                var entry = owner.DataEntries.FirstOrDefault(dataEntry => dataEntry.Id == listId);

                                if (entry != null)
                                {
                                    dataEntryDependencies.Add(entry);
                                    if (!ownerEntities.Contains(owner))
                                    {
                                        ownerEntities.Add(owner);
                                    }

                                    // Recurses into each child entity property of the found
                                    // entry's definition, so references nested inside list
                                    // elements end up in the same two lists.
                                    foreach (var childEntityProperty in entry.Owner.Properties.ChildEntityProperties)
                                    {
                                        var subValue = entry.DataValues.FirstOrDefault(dataValue => dataValue.PropertyId == childEntityProperty.Id);
                                        GetDataEntryDependencies(subValue, childEntityProperty, dataEntryDependencies, ownerEntities);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "Getting data entry dependencies");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataDependencyAnalysisResult EvaluateInheritanceDependencies(IEnumerable<DataEntry> dataEntries)
        {
            try
            {
                return EvaluateDataEntryDependencies(dataEntries);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "evaluating data entry dependencies");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DataDependencyAnalysisResult EvaluateDataEntryDependencies(IEnumerable<DataEntry> dataEntries)
        {
            try
            {
                // Materializes the input once, so the per-entry lookups scan a fixed list instead
                // of enumerating the caller's sequence again.
                var dataEntriesList = dataEntries.ToList();
                var dependencyDictionary = EvaluateDataEntryDependenciesMap(dataEntriesList);

                return new DataDependencyAnalysisResult(dependencyDictionary);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "evaluating data entry dependencies");
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IDictionary<DataEntry, HashSet<DataEntry>> EvaluateDataEntryDependenciesMap(IEnumerable<DataEntry> dataEntries)
        {
            // A concurrent dictionary is used because the direct-dependency pass below adds keys
            // from per-entry calls that may run in parallel.
            var concurrentDependencyDictionary = new ConcurrentDictionary<DataEntry, HashSet<DataEntry>>();

            // Liste mit den DataEntries abhängen
            // Wird parallel gerechnet
            dataEntries.ForEachParallel(dataEntry =>
            {
                // Each call fills the set only for its own entry, and only with direct references.
                // The returned set is not used here.
                DetermineInformationDependencies(dataEntry, dataEntries, concurrentDependencyDictionary);
            });

            // Die Abhängigkeitsstufen werden in das Dictionary aufgenommen von [Start B,[A]], [A,[B,C]], [C, [d,e,f]]
            bool hasUpdates;

            // Repeats full passes until no set grows, which yields the transitive closure. For
            // A:{B}, B:{C}, C:{}, the first pass adds C to A's set and sets hasUpdates; the second
            // pass changes nothing and ends the loop.
            do
            {
                hasUpdates = false;
                foreach (var container in concurrentDependencyDictionary)
                {
                    var dependentDataEntries = container.Value;

                    // Takes a snapshot because UnionWith below grows this same set, and
                    // enumerating a HashSet while it is being modified throws.
                    foreach (var informationPair in dependentDataEntries.ToList())
                    {
                        var originalCount = dependentDataEntries.Count;

                        // Indexing does not miss, since each dependency comes from the input list
                        // and therefore has its own key.
                        dependentDataEntries.UnionWith(concurrentDependencyDictionary[informationPair]);

                        var newCount = dependentDataEntries.Count;
                        if (originalCount != newCount)
                        {
                            hasUpdates = true;
                        }
                    }
                }
            } while (hasUpdates);

            return concurrentDependencyDictionary;
        }

        /// <summary>
        /// For one data entry all childs are analysed and then added to the dependency map
        /// </summary>
        /// <param name="originDataEntry">The entry to be analysed.</param>
        /// <param name="dataEntries">All entries which shall be analysed against the origin entry.</param>
        /// <param name="concurrentDependencyDictionary">The current results.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private HashSet<DataEntry> DetermineInformationDependencies(DataEntry originDataEntry, IEnumerable<DataEntry> dataEntries, ConcurrentDictionary<DataEntry, HashSet<DataEntry>> concurrentDependencyDictionary)
        {
            // An entry that is already in the map is not analysed again; its existing set is
            // returned.
            if (!concurrentDependencyDictionary.TryGetValue(originDataEntry, out var dependentDataEntries))
            {
                dependentDataEntries = new HashSet<DataEntry>();
                // The empty set is registered before it is filled, and only this call adds to it.
                concurrentDependencyDictionary.TryAdd(originDataEntry, dependentDataEntries);

                foreach (DataValue informationModel in originDataEntry.DataValues)
                {
                    //Single value
                    if (informationModel.Value is Identifier dependentDataEntryId)
                    {
                        // References are resolved only against the analysed entries, so an
                        // identifier pointing outside that set is dropped. Each lookup scans the
                        // whole input.
                        var nestedDataEntry = dataEntries.FirstOrDefault(dataEntry => dataEntry.Id == dependentDataEntryId);
                        if (nestedDataEntry != null)
                        {
                            dependentDataEntries.Add(nestedDataEntry);
                        }
                    }
                    //Currency
                    else if (informationModel.CurrencyId != null)
                    {
                        var currentProperty = originDataEntry.Owner.Properties.FirstOrDefault(property => property.Id == informationModel.PropertyId);

                        if (currentProperty is SimpleEntityDefinitionProperty && ((SimpleEntityDefinitionProperty)currentProperty).DataType is CurrencyTypeDefinition)
                        {
                            var dependentCurrency = dataEntries.FirstOrDefault(currentDataEntry => currentDataEntry.Id == informationModel.CurrencyId);
                            if (dependentCurrency != null)
                            {
                                dependentDataEntries.Add(dependentCurrency);
                            }
                        }
                    }
                    //List
                    else
                    {
                        // Any value that is neither an identifier nor a currency reference is
                        // treated as a possible list, and only Identifier elements inside it are
                        // followed.
                        var valueChilds = informationModel.Value as List<object>;
                        if (valueChilds.IsNotEmpty())
                        {
                            foreach (var valueObject in valueChilds)
                            {
                                if (valueObject is Identifier objectId)
                                {
                                    var dependentDataEntry = dataEntries.FirstOrDefault(currentDataEntry => currentDataEntry.Id == objectId);
                                    if (dependentDataEntry != null)
                                    {
                                        dependentDataEntries.Add(dependentDataEntry);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return dependentDataEntries;
        }
    }
}

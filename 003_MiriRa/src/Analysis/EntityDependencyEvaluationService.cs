/*
 * Builds a map from each entity in a set of library definitions to every entity it depends on,
 * directly or through others, and orders entities so that their bases come first. The public
 * methods differ only in the two flags they pass to EvaluateEntityDependencies. Base, merge and
 * parent links are always gathered. Property links are added by the property and full evaluations,
 * and process links only by the full one. Direct links are gathered per entity in parallel, then
 * repeated union passes close them transitively before the map is wrapped in an
 * EntityDependencyAnalysisResult.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.ServiceLocation;
using MiriRa.BoundedContext;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Analysis
{
    [Singleton]
    public class EntityDependencyEvaluationService : IEntityDependencyEvaluationService
    {
        /// <summary>
        /// Resolves the registered singleton from the service factory on each access instead of
        /// holding it in a field.
        /// </summary>
        public static IEntityDependencyEvaluationService Current => ServiceFactory.Current.GetSingleton<IEntityDependencyEvaluationService>();

        #region IEntityDependencyEvaluationService

        /// <summary>
        /// Determine the entity dependencies for all entities which are defined in the library definitions.
        /// </summary>
        /// <param name="libraryDefinitions">The library definitions</param>
        /// <param name="operatingContext">The operating context</param>
        public EntityDependencyAnalysisResult EvaluateAllEntityDependencies(IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext)
        {
            try
            {
                return EvaluateEntityDependencies(libraryDefinitions, operatingContext, true, true);
            }
            catch (Exception ex)
            {
                // The private evaluation has already logged the same failure with the same text,
                // so an error is logged once per level it passes through. The bare throw keeps the
                // original stack trace.
                ExceptionLogger.LogException(ex, "evaluating entity dependencies");
                throw;
            }
        }

        /// <summary>
        /// Determine the entity dependencies where the entities depend on properties.
        /// </summary>
        /// <param name="libraryDefinitions">The library definitions</param>
        /// <param name="operatingContext">The operating context</param>
        public EntityDependencyAnalysisResult EvaluateEntityPropertyDependencies(IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext)
        {
            try
            {
                return EvaluateEntityDependencies(libraryDefinitions, operatingContext, true, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "evaluating entity dependencies");
                throw;
            }
        }

        /// <summary>
        /// Determine the entity dependencies for entities which are involved in the inheritance of other entities.
        /// </summary>
        /// <param name="libraryDefinitions">The library definitions</param>
        /// <param name="operatingContext">The operating context</param>
        public EntityDependencyAnalysisResult EvaluateInheritanceDependencies(IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext)
        {
            try
            {
                // With both flags cleared, only BasedOn, MergedFrom and the containing parent
                // entity are collected, and they are still closed transitively.
                return EvaluateEntityDependencies(libraryDefinitions, operatingContext, false, false);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "evaluating entity dependencies");
                throw;
            }
        }

        /// <summary>
        /// Orders entities so that each one comes after its BasedOn and, for extended entities,
        /// after its MergedFrom. It cycles a queue: an entity whose prerequisites are not yet
        /// placed goes back to the end. For example, with B based on A and the queue [B, A], B is
        /// requeued, then A is placed, then B, giving [A, B]. The loop ends only once every entity
        /// is placed, so each prerequisite must itself be one of the keys and the links must not
        /// form a cycle.
        /// </summary>
        public IList<IEntityDefinition> RetrieveEntitiesInInheritanceOrder(IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext)
        {
            try
            {
                var entityDependencyAnalysisResult = EvaluateInheritanceDependencies(libraryDefinitions, operatingContext);

                var sortedEntities = new OrderedHashSet<IEntityDefinition>();
                // Only the keys are used here; the transitive dependency sets themselves are not
                // read.
                var entities = new Queue<IEntityDefinition>(entityDependencyAnalysisResult.DependencyMap.Keys);

                while (entities.Count > 0)
                {
                    var inheritanceDependenciesReady = true;
                    var entity = entities.Dequeue();
                    if (entity.BasedOn != null && !sortedEntities.Contains(entity.BasedOn))
                    {
                        inheritanceDependenciesReady = false;
                    }

                    if (inheritanceDependenciesReady)
                    {
                        // Checked only once the BasedOn condition holds; plain entities skip this
                        // test.
                        if (entity is IExtendedEntityDefinition extendedEntity && !sortedEntities.Contains(extendedEntity.MergedFrom))
                        {
                            inheritanceDependenciesReady = false;
                        }
                    }

                    if (inheritanceDependenciesReady)
                    {
                        sortedEntities.Add(entity);
                    }
                    else
                    {
                        entities.Enqueue(entity);
                    }
                }

                return sortedEntities.ToList();
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "retrieving entity definitions in inheritance order");
                throw;
            }
        }

        #endregion
        
        /// <summary>
        /// Flattens the entity definitions of every library into one list and passes the two flags
        /// through unchanged.
        /// </summary>
        private EntityDependencyAnalysisResult EvaluateEntityDependencies(IEnumerable<ILibraryDefinition> libraryDefinitions, IOperatingContext operatingContext, bool evaluatePropertyDependencies, bool evaluateListedIn)
        {
            try
            {
                var entityDefinitions = libraryDefinitions.SelectMany(libraryDefinition => libraryDefinition.EntityDefinitions).ToList();
                var dependencyMap = EvaluateDependencies(entityDefinitions, operatingContext, evaluatePropertyDependencies, evaluateListedIn);
                return new EntityDependencyAnalysisResult(dependencyMap);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "evaluating entity dependencies");
                throw;
            }
        }

        private IDictionary<IEntityDefinition, HashSet<IEntityDefinition>> EvaluateDependencies(IEnumerable<IEntityDefinition> entities, IOperatingContext operatingContext, bool evaluatePropertyDependencies, bool evaluateListedIn)
        {
            // A concurrent dictionary is needed because the per-entity evaluations below run in
            // parallel and each one adds its own entry.
            var dependencyMap = new ConcurrentDictionary<IEntityDefinition, HashSet<IEntityDefinition>>();

            // First phase: each entity gets only its direct dependencies.
            entities.ForEachParallel(entityDefinition =>
            {
                EvaluateDependencies(entityDefinition, operatingContext, dependencyMap, evaluatePropertyDependencies, evaluateListedIn);
            });

            // Second phase: every set is merged with the sets of its members until a full pass
            // adds nothing, which yields the transitive closure. For example, with A→{B} and
            // B→{C}, A's set grows to {B, C}, and a later pass finds no growth and stops.
            var haveDependenciesChanged = false;
            do
            {
                haveDependenciesChanged = false;

                foreach (var entityDependencies in dependencyMap)
                {
                    var dependentEntities = entityDependencies.Value;
                    // The set is copied to a list because UnionWith below grows the same set that
                    // is being iterated.
                    foreach (var entity in dependentEntities.ToList())
                    {
                        var numberOfEntitiesBeforeUnionWith = dependentEntities.Count;
                        // The indexer requires every listed dependency to be a key as well. An
                        // entity outside the evaluated libraries raises KeyNotFoundException,
                        // which the callers log and rethrow.
                        dependentEntities.UnionWith(dependencyMap[entity]);
                        var numberOfEntitiesAfterUnionWith = dependentEntities.Count;
                        // Sets only grow and are bounded by the number of entities, so the loop
                        // reaches a fixed point even with cycles. With A→{B} and B→{A}, both sets
                        // end as {A, B}, so each entity depends on itself.
                        if (numberOfEntitiesBeforeUnionWith != numberOfEntitiesAfterUnionWith)
                        {
                            haveDependenciesChanged = true;
                        }
                    }
                }
            } while (haveDependenciesChanged);

            return dependencyMap;
        }

        /// <summary>
        /// Builds the direct dependency set for one entity and stores it in the shared map. If the
        /// entity already has an entry, the stored set is returned without being rebuilt.
        /// </summary>
        private HashSet<IEntityDefinition> EvaluateDependencies(IEntityDefinition entityDefinition, IOperatingContext operatingContext, ConcurrentDictionary<IEntityDefinition, HashSet<IEntityDefinition>> dependencyMap, bool evaluatePropertyDependencies, bool evaluateListedIn)
        {
            if (!dependencyMap.TryGetValue(entityDefinition, out var entitySet))
            {
                entitySet = new HashSet<IEntityDefinition>();
                // The set is registered before it is filled, and the additions below go into that
                // same instance.
                dependencyMap.TryAdd(entityDefinition, entitySet);

                if (entityDefinition.BasedOn != null)
                {
                    entitySet.Add(entityDefinition.BasedOn);
                }

                if (entityDefinition is IExtendedEntityDefinition entity)
                {
                    entitySet.Add(entity.MergedFrom);
                }

                // Finds the containing entity by scanning all definitions known to the operating
                // context, not just the libraries being evaluated, for one whose Children include
                // this entity. Only the first match is taken, and this scan runs once per entity.
                var parentEntityDefinition = EntityDefinitionService.Current.RetrieveDefinitions(operatingContext).FirstOrDefault(e => e.Children.Contains(entityDefinition));
                if (parentEntityDefinition != null)
                {
                    entitySet.Add(parentEntityDefinition);
                }

                // Determine entities on which this entity depends for its properties
                if (evaluatePropertyDependencies)
                {
                    EvaluatePropertyDependencies(entityDefinition, entitySet);
                }

                if (evaluateListedIn)
                {
                    EvaluateListedInDependencies(entityDefinition, operatingContext, entitySet);
                }
            }

            return entitySet;
        }

        /// <summary>
        /// Evaluates the dependencies on entities which are defined via the properties of the specified entity.
        /// </summary>
        /// <param name="entityDefinition">The entity definition</param>
        /// <param name="usesSet">The set with the entities on which used via properties the specified entity uses</param>
        private void EvaluatePropertyDependencies(IEntityDefinition entityDefinition, HashSet<IEntityDefinition> usesSet)
        {
            // Dependencies on simple properties
            foreach (var simpleProperty in entityDefinition.Properties.SimpleProperties)
            {
                // A simple property contributes only when its inner type counts as an entity and
                // unwraps to a complex type. The complex type's model definition is then taken as
                // the entity depended on.
                if (simpleProperty.DataType.InnerTypeDefinition.IsEntity() && simpleProperty.DataType.InnerTypeDefinition.Unwrap() is IComplexTypeDefinition complexDataType)
                {
                    usesSet.Add((IEntityDefinition)complexDataType.ModelDefinition);
                }
            }

            // Dependencies on child properties
            foreach (var propertyDefinition in entityDefinition.Properties.ChildEntityProperties)
            {
                var childEntityDefinition = propertyDefinition.ChildEntityDefinition;
                // Every child entity property adds its child definition, with no further
                // filtering.
                usesSet.Add(childEntityDefinition);
            }
        }

        /// <summary>
        /// Evaluates the dependencies on entities which are listed in a list property of a process.
        /// </summary>
        /// <param name="entityDefinition">The entity definition</param>
        /// <param name="operatingContext">The operating context</param>
        /// <param name="dependencies">The set with the dependent entities on which used via properties the specified entity uses</param>
        private void EvaluateListedInDependencies(IEntityDefinition entityDefinition, IOperatingContext operatingContext, HashSet<IEntityDefinition> dependencies)
        {
            foreach (var processProperty in entityDefinition.ProcessProperties)
            {
                var process = processProperty.ProcessDefinition;
                // Any input or output variable of the process that is typed with an entity makes
                // this entity depend on that entity type.
                foreach (var inputOutputVariable in process.RetrieveInputOutputVariables())
                {
                    if (inputOutputVariable.DataType.InnerTypeDefinition.IsEntity() && inputOutputVariable.DataType.InnerTypeDefinition.Unwrap() is IComplexTypeDefinition complexDataType)
                    {
                        dependencies.Add((IEntityDefinition)complexDataType.ModelDefinition);
                    }
                }

                // Only diagram-based process models are walked further; other model kinds
                // contribute nothing beyond their variables.
                if (process.RetrieveProcessModel() is ProcessDiagramModel processDiagramModel)
                {
                    var processNodes = processDiagramModel.ProcessNodes.OfType<IProcessNode>().ToList();
                    foreach (var processNode in processNodes)
                    {
                        // A fresh visitor is created for every node, and its Dependencies are
                        // copied into the set after that node has been visited.
                        var entityDependencyVisitor = new ProcessDependencyVisitor(operatingContext);

                        processNode.Accept(entityDependencyVisitor);
                        
                        if (entityDependencyVisitor.Dependencies.IsNotEmpty())
                        {
                            foreach (var dependency in entityDependencyVisitor.Dependencies)
                            {
                                dependencies.Add(dependency);
                            }
                        }
                    }
                }
            }
        }
    }
}

/*
 * Removes an entity definition and repairs the models that depend on it. FindTargets asks the
 * usage finder for every usage of the entity and drops process-node usages inside processes the
 * entity owns. It wraps the rest as targets that carry PerformActionForUsage. PerformRefactoring
 * then works only on actionable targets: it strips the entity from view element nodes, then queues
 * process changes and entity changes on the shared session, removing what the entity owns and
 * re-basing direct descendants.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class RemoveEntityRefactoringTask : DestructiveRefactoringTask
    {
        public override string Description => $"Remove entity {EntityDefinition.Name}";

        public override bool AllowDirtyModels => false;

        public override string DisplayName => "Remove Entity";

        public override string RefactoringWarning => $"{Description} may result in breaking changes.";

        public IEntityDefinition EntityDefinition { get; private set; }

        public RemoveEntityRefactoringTask(IEntityDefinition entityDefinition)
        {
            EntityDefinition = entityDefinition;
        }

        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                var foundUsages = UsageFinderService.Current.FindEntityUsages(new EntityUsageSearchCriterion(EntityDefinition, operatingContext), openModelDefinitions, operatingContext, refactoringSession);
                // Process-node usages inside a process owned by the removed entity are gathered
                // here and subtracted below, so they never become targets of their own.
                var excludedLocation = new List<IFoundUsage>();
                foreach (var usage in foundUsages.Where(usage => usage.UsageLocation.LocationType == UsageLocationType.ProcessNode))
                {
                    if (usage.UsageLocation.ModelDefinition is IProcessDefinition processDefinition
                        && processDefinition.Owner.Equals(EntityDefinition))
                    {
                        excludedLocation.Add(usage);
                    }
                }

                // LINQ Except also yields distinct elements, so a usage found twice appears once
                // among the targets.
                return CreateRefactoringTargets(foundUsages.Except(excludedLocation).ToList(), foundUsage => new RefactoringTargetUsage(foundUsage, PerformActionForUsage));
            }
            catch (Exception exception)
            {
                // The failure is logged with the entity, and throw rethrows it with its original
                // stack trace.
                ExceptionLogger.LogException(exception, "finding refactoring targets for removing the entity [{0}]", EntityDefinition);
                throw;
            }
        }

        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            // The set holds each model behind an actionable target once; for example, three
            // actionable usages inside one process give one process entry.
            var actionableTargets = availableTargets.Where(targetUsage => targetUsage.IsActionable()).ToList();
            var resolvedModels = actionableTargets.Select(targetUsage => targetUsage.TargetModelDefinition).ToHashSet();

            foreach (var targetUsage in actionableTargets)
            {
                // Only view element nodes are edited usage by usage; process and entity models are
                // handled per model below.
                if (targetUsage.Usage.UsageLocation.LocationType == UsageLocationType.ViewElementNode)
                {
                    RemoveDependentViewElementNode(targetUsage, refactoringSession);
                }
            }

            ActivateDependentProcesses(resolvedModels.OfType<IProcessDefinition>(), refactoringSession);
            RefactorDependentModelDefinitions(resolvedModels.OfType<IEntityDefinition>(), refactoringSession);
        }

        /// <summary>
        /// A process owned by the removed entity is queued for removal. Otherwise, unless its root
        /// process is owned by the entity, a process whose direct base is owned by the entity moves
        /// onto that base's own base. For example, if C is based on B, B is owned by the entity and
        /// B is based on A, then C becomes based on A. If B has no base, C is untouched.
        /// </summary>
        private void ActivateDependentProcesses(IEnumerable<IProcessDefinition> dependentProcesses, ModelDefinitionRefactoringSession refactoringSession)
        {
            foreach (var dependentProcess in dependentProcesses)
            {
                if (Equals(dependentProcess.Owner, EntityDefinition))
                {
                    // Is the processDefinition owned by the entity which is being removed?
                    refactoringSession.AddRemoveModelTarget(dependentProcess);
                }
                else if (!Equals(dependentProcess.FindRootProcess().Owner, EntityDefinition))
                {
                    // Is the processDefinition inheriting from the entity which is being removed and not being its root?
                    var baseProcess = dependentProcess.BaseProcessDefinition;
                    if (baseProcess != null
                        && Equals(baseProcess.Owner, EntityDefinition)
                        && baseProcess.BaseProcessDefinition != null)
                    {
                        // The base is changed before RefreshInheritedVariables so the refresh
                        // reads from the new base.
                        dependentProcess.BaseProcessDefinition = baseProcess.BaseProcessDefinition;
                        dependentProcess.RefreshInheritedVariables();
                        refactoringSession.AddUpdateModelTarget(dependentProcess);
                    }
                }
            }
        }

        /// <summary>
        /// The removed entity itself is queued for removal. An entity directly based on it is
        /// re-based onto the removed entity's base, but only when the removed entity has a base and
        /// is not its inheritance root. For example, if E is based on D and F is based on E, then F
        /// becomes based on D.
        /// </summary>
        private void RefactorDependentModelDefinitions(IEnumerable<IEntityDefinition> dependentEntityDefinition, ModelDefinitionRefactoringSession refactoringSession)
        {
            var orderedEntityDefinitions = EntityDefinitionService.Current.RetrieveEntitiesInInheritanceOrder(dependentEntityDefinition);

            foreach (var entityDefinition in orderedEntityDefinitions)
            {
                if (Equals(entityDefinition, EntityDefinition))
                {
                    refactoringSession.AddRemoveModelTarget(entityDefinition);
                }
                else if (EntityDefinition.BasedOn != null
                         && !Equals(EntityDefinition.InheritanceRoot, EntityDefinition)
                         && Equals(entityDefinition.BasedOn, EntityDefinition))
                {
                    // BasedOn is set before RefreshProperties so the refreshed properties come
                    // from the new base.
                    entityDefinition.BasedOn = EntityDefinition.BasedOn;
                    entityDefinition.RefreshProperties();
                    refactoringSession.AddUpdateModelTarget(entityDefinition);
                }
            }
        }

        /// <summary>
        /// Acts only for a view element node location holding an entity usage; otherwise nothing is
        /// removed and no update is queued.
        /// </summary>
        private void RemoveDependentViewElementNode(IRefactoringTargetUsage modelValueTargetUsage, ModelDefinitionRefactoringSession refactoringSession)
        {
            if (modelValueTargetUsage.Usage.UsageLocation is ViewElementNodeUsageLocation viewElementNodeUsageLocation
                && modelValueTargetUsage.Usage is EntityUsage entityUsage)
            {
                viewElementNodeUsageLocation.Location.RemoveDependency(entityUsage.EntityDefinition);
                refactoringSession.AddUpdateModelTarget(modelValueTargetUsage.TargetModelDefinition);
            }
        }

        /// <summary>
        /// The first check that returns decides the result. An entity-definition usage left
        /// unsettled by the first three checks falls through to the checks below, ending at false
        /// unless one matches.
        /// </summary>
        private bool PerformActionForUsage(IFoundUsage usage)
        {
            if (usage.UsageLocation.LocationType == UsageLocationType.EntityDefinition)
            {
                if (Equals(usage.UsageLocation.ModelDefinition, EntityDefinition))
                {
                    return true;
                }
                
                // For a root entity, other entity usages are refused, matching
                // RefactorDependentModelDefinitions, which re-bases descendants only for a
                // non-root entity.
                if (Equals(EntityDefinition.InheritanceRoot, EntityDefinition))
                {
                    return false;
                }
                
                if (usage.UsageType.HasFlag(UsageType.Descendant))
                {
                    return true;
                }
            }

            if (usage.UsageLocation.LocationType == UsageLocationType.ModelProperty)
            {
                return false;
            }

            if (usage.UsageLocation is ProcessDefinitionUsageLocation processDefinitionLocation)
            {
                var location = processDefinitionLocation.Location;
                // These owner and root checks mirror the ones in ActivateDependentProcesses.
                if (Equals(location.Owner, EntityDefinition))
                {
                    return true;
                }

                if (Equals(location.FindRootProcess().Owner, EntityDefinition))
                {
                    return false;
                }

                return true;
            }
            
            if (usage.UsageLocation.LocationType == UsageLocationType.ViewElementNode)
            {
                // A view element node is accepted unless the usage carries the Descendant flag.
                return !usage.UsageType.HasFlag(UsageType.Descendant);
            }

            if (usage.UsageLocation.LocationType == UsageLocationType.ProcessNode
                || usage.UsageLocation.LocationType == UsageLocationType.ProcessParameter)
            {
                // Process node and parameter usages count only inside a process the entity owns.
                if (usage.UsageLocation.ModelDefinition is IProcessDefinition processDefinition)
                {
                    return Equals(processDefinition.Owner, EntityDefinition);
                }
            }

            return false;
        }
    }
}

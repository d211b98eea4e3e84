/*
 * Removes a view element pack. FindTargets gets the pack's view usages and marks them actionable
 * except two kinds: usages inside processes not owned by the pack, and usages at element pack
 * nodes outside any process. PerformRefactoring sends each actionable target to up to two
 * handlers. Container-definition locations remove a pack model, and graph models have their
 * pack-owned process removed. View element node locations in other models drop their dependency on
 * the pack and are queued for update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    public class RemoveElementPackRefactoringTask : DestructiveRefactoringTask
    {
        public override string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return $"Remove element pack {ElementPackDefinition.Name}"; }
        }

        public override bool AllowDirtyModels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        public override string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "Remove Element Pack"; }
        }

        public IViewElementPackDefinition ElementPackDefinition { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RemoveElementPackRefactoringTask(IViewElementPackDefinition elementPackDefinition)
        {
            ElementPackDefinition = elementPackDefinition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // The search criterion is built from the pack alone; the operating context is
                // passed only to the finder.
                var usages = UsageFinderService.Current.FindViewUsages(new ViewUsageSearchCriterion(ElementPackDefinition), openModelDefinitions, operatingContext,
                    refactoringSession);

                return CreateRefactoringTargets(usages, usage => new RefactoringTargetUsage(usage, o =>
                {
                    var isActionable = true;
                    // The process check runs first, so a usage inside a process owned by the pack
                    // stays actionable whatever its location type. The element-pack-node rule
                    // applies only outside processes.
                    if (o.UsageLocation.ModelDefinition is IProcessDefinition processDefinition)
                    {
                        if (!processDefinition.Owner.Equals(ElementPackDefinition))
                        {
                            isActionable = false;
                        }
                    }
                    else if (o.UsageLocation.LocationType == UsageLocationType.ViewElementPackNode)
                    {
                        isActionable = false;
                    }

                    return isActionable;
                }));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding refactoring targets for removing the element pack [{0}]", ElementPackDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            // The container check is independent of the branch below, so a single target can be
            // handled by both RemoveViewElementPack and one of the following methods.
            foreach (var target in availableTargets.Where(targetUsage => targetUsage.IsActionable()))
            {
                if (target.Usage.UsageLocation.LocationType == UsageLocationType.ViewElementContainerDefinition)
                {
                    RemoveViewElementPack(target, refactoringSession);
                }

                // Graph-typed models go to ChangeProcessDefinition, which acts only on a process
                // owned by the pack; any other model is updated only at view element node
                // locations.
                if (target.TargetModelDefinition.ModelType == ModelType.Graph)
                {
                    ChangeProcessDefinition(target, refactoringSession);
                }
                else
                {
                    if (target.Usage.UsageLocation.LocationType == UsageLocationType.ViewElementNode)
                    {
                        UpdateViewElement(target, refactoringSession);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveViewElementPack(IRefactoringTargetUsage usage, ModelDefinitionRefactoringSession refactoringSession)
        {
            // Only a target model that is itself an element pack is removed; other container
            // definitions are left unchanged.
            if (usage.TargetModelDefinition is IViewElementPackDefinition)
            {
                refactoringSession.AddRemoveModelTarget(usage.TargetModelDefinition);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateViewElement(IRefactoringTargetUsage usage, ModelDefinitionRefactoringSession refactoringSession)
        {
            if (usage.Usage.UsageLocation is ViewElementNodeUsageLocation viewElementNodeUsageLocation)
            {
                // The node is changed in place, and then its model is queued for update in the
                // session.
                viewElementNodeUsageLocation.Location.RemoveDependency(ElementPackDefinition);
                refactoringSession.AddUpdateModelTarget(usage.TargetModelDefinition);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ChangeProcessDefinition(IRefactoringTargetUsage usage, ModelDefinitionRefactoringSession refactoringSession)
        {
            // When no pack is set, this method queues nothing.
            if (ElementPackDefinition != null)
            {
                if (usage.TargetModelDefinition is IProcessDefinition processDefinition
                    && processDefinition.Owner.Equals(ElementPackDefinition))
                {
                    refactoringSession.AddRemoveModelTarget(processDefinition);
                }
            }
        }
    }
}

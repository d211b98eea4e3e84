/*
 * Removes a data contract definition. FindTargets takes its usages, drops process-node usages
 * found inside processes it owns, and wraps the rest with a predicate that decides which are
 * actionable. PerformRefactoring then works on the model definitions of the actionable targets.
 * Processes it owns are removed, and processes whose direct base it owns are rebased onto that
 * base's own base. Data contracts derived directly from it are rebased onto its base. The
 * definition itself is queued for removal when it appears among those models. Every change is
 * recorded through the refactoring session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class RemoveDataTransferRefactoringTask : DestructiveRefactoringTask
    {
        public override string Description
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return $"Remove data contract {DataTransferDefinition.Name}"; }
        }

        public override bool AllowDirtyModels
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        public override string DisplayName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return "Remove Data Contract"; }
        }

        /// <summary>
        /// Set only by the constructor; every check in this class compares against it with Equals.
        /// </summary>
        public IDataTransferDefinition DataTransferDefinition { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RemoveDataTransferRefactoringTask(IDataTransferDefinition dataTransferDefinition)
        {
            DataTransferDefinition = dataTransferDefinition;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IRefactoringTargetUsage> FindTargets(
            IList<IModelDefinition> openModelDefinitions,
            IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                var usages = UsageFinderService.Current.FindDataTransferUsages(
                    new DataTransferUsageSearchCriterion(DataTransferDefinition, operatingContext),
                    openModelDefinitions,
                    operatingContext,
                    refactoringSession);
                // Process-node usages that sit inside processes owned by the removed contract are
                // collected here so the Except call below leaves them out of the targets.
                var usageInDataTransferToRemove = new List<IFoundUsage>();
                foreach (var usage in usages.Where(usage => usage.UsageLocation.LocationType == UsageLocationType.ProcessNode))
                {
                    if (usage.UsageLocation.ModelDefinition is IProcessDefinition processDefinition
                        && processDefinition.Owner.Equals(DataTransferDefinition))
                    {
                        usageInDataTransferToRemove.Add(usage);
                    }
                }

                return CreateRefactoringTargets(
                    usages.Except(usageInDataTransferToRemove).ToList(),
                    usage => new RefactoringTargetUsage(
                        usage,
                        o =>
                        {
                            // A usage in the removed contract itself is actionable. If the
                            // contract is its own inheritance root, it has no base that other
                            // contracts could be rebased onto, so their usages are not actionable.
                            // Otherwise only descendant usages are actionable. Anything else falls
                            // through to the checks below.
                            if (o.UsageLocation.LocationType == UsageLocationType.DataTransferDefinition)
                            {
                                if (Equals(o.UsageLocation.ModelDefinition, DataTransferDefinition))
                                {
                                    return true;
                                }
                                if (Equals(DataTransferDefinition.InheritanceRoot, DataTransferDefinition))
                                {
                                    return false;
                                }
                                if (o.UsageType.HasFlag(UsageType.Descendant))
                                {
                                    return true;
                                }
                            }

                            // Usages located at a model property are never actionable.
                            if (o.UsageLocation.LocationType == UsageLocationType.ModelProperty)
                            {
                                return false;
                            }

                            // A process owned by the contract is actionable because it is removed.
                            // A process whose root process is owned by the contract is not
                            // actionable, matching the skip in PerformRefactoring. Any other
                            // process is actionable, for example one whose direct base is owned by
                            // the contract and gets rebased.
                            if (o.UsageLocation is ProcessDefinitionUsageLocation processDefinitionLocation)
                            {
                                var process = processDefinitionLocation.Location;
                                if (Equals(process.Owner, DataTransferDefinition))
                                {
                                    return true;
                                }

                                if (Equals(process.FindRootProcess().Owner, DataTransferDefinition))
                                {
                                    return false;
                                }

                                return true;
                            }

                            // Node and parameter usages are actionable only inside a process owned
                            // by the contract; every other location type ends at the final false.
                            if ((o.UsageLocation.LocationType == UsageLocationType.ProcessNode) ||
                                (o.UsageLocation.LocationType == UsageLocationType.ProcessParameter)
                            )
                            {
                                if (o.UsageLocation.ModelDefinition is IProcessDefinition process)
                                {
                                    return Equals(process.Owner, DataTransferDefinition);
                                }
                            }

                            return false;
                        }
                    )
                );
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding refactoring targets for removing the dataTransfer [{0}]",
                    DataTransferDefinition);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformRefactoring(
            IList<IModelDefinition> openModelDefinitions,
            IOperatingContext operatingContext,
            List<IRefactoringTargetUsage> availableTargets,
            ModelDefinitionRefactoringSession refactoringSession)
        {
            // The hash set gives one entry per model definition, so a model with several
            // actionable usages is still processed only once.
            var modelDefinitions = availableTargets.Where(targetUsage => targetUsage.IsActionable()).Select(targetUsage => targetUsage.TargetModelDefinition)
                .ToHashSet();
            var allProcessDefinitions = modelDefinitions.OfType<IProcessDefinition>();
            foreach (var process in allProcessDefinitions)
            {
                if (Equals(process.Owner, DataTransferDefinition))
                {
                    refactoringSession.AddRemoveModelTarget(process);
                }
                else if (Equals(process.FindRootProcess().Owner, DataTransferDefinition))
                {
                    // Processes inherited from a root owned by the contract are left unchanged
                    // here.
                    continue;
                }
                else
                {
                    // Example: if P2 is based on P1, P1 is owned by the contract, and P1 is based
                    // on P0, then P2 becomes based on P0 and its inherited variables are
                    // refreshed. If P1 has no base, P2 is left as it is.
                    var parentProcess = process.BaseProcessDefinition;
                    if (parentProcess != null && Equals(parentProcess.Owner, DataTransferDefinition) && parentProcess.BaseProcessDefinition != null)
                    {
                        process.BaseProcessDefinition = parentProcess.BaseProcessDefinition;
                        process.RefreshInheritedVariables();
                        refactoringSession.AddUpdateModelTarget(process);
                    }
                }
            }

            var allDataTransferDefinitions = modelDefinitions.OfType<IDataTransferDefinition>();

            // Data contracts are visited in the order that RetrieveModelsInInheritanceOrder
            // returns for the actionable set.
            foreach (var dataTransfer in DataTransferDefinitionService.Current.RetrieveModelsInInheritanceOrder(allDataTransferDefinitions))
            {
                if (Equals(dataTransfer, DataTransferDefinition))
                {
                    refactoringSession.AddRemoveModelTarget(dataTransfer);
                }
                else if (
                    DataTransferDefinition.BasedOn != null &&
                    !Equals(DataTransferDefinition.InheritanceRoot, DataTransferDefinition) &&
                    Equals(dataTransfer.BasedOn, DataTransferDefinition))
                {
                    // Only direct children are rebased, and only when the removed contract has a
                    // base and is not its own root. Example: C based on D, which is based on B,
                    // becomes C based on B, and then C's properties are refreshed from the new
                    // base.
                    dataTransfer.BasedOn = DataTransferDefinition.BasedOn;
                    dataTransfer.RefreshProperties();
                    refactoringSession.AddUpdateModelTarget(dataTransfer);
                }
            }
        }
    }
}

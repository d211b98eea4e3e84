using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.DataTransfer;
using MiriRa.ExternalService;
using MiriRa.BoundedContext;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Removes an external reference together with its resources, its external processes and the
    /// data transfer definitions it originates, plus the processes those data transfers own.
    /// </summary>
    public class RemoveExternalReferenceRefactoringTask : DestructiveRefactoringTask
    {
        #region Fields (1)

        private IExternalReferenceDefinition externalReferenceDefinition;

        #endregion Fields

        #region Public members

        #region Properties (3)

        public override string Description => $"Remove External Reference {externalReferenceDefinition.Name}";

        public override bool AllowDirtyModels => false;

        /// <summary>
        /// Gets the display name of the refactoring operation, used when displaying an exception dialog
        /// </summary>
        public override string DisplayName => "Remove External Reference";

        /// <summary>
        /// got the external reference definitio to be removed
        /// </summary>
        public IExternalReferenceDefinition ExternalReferenceDefinition { get => externalReferenceDefinition; private set => externalReferenceDefinition = value; }

        #endregion Properties

        #region Constructors (1)

        public RemoveExternalReferenceRefactoringTask(IExternalReferenceDefinition externalReferenceDefinition)
        {
            ExternalReferenceDefinition = externalReferenceDefinition;
        }

        #endregion Constructors

        #region Methods (1)

        /// <summary>
        /// Find the targets that will be affected by the refactoring task
        /// </summary>
        /// <param name="openModelDefinitions">List of model definitions currently open in renravel</param>
        /// <param name="operatingContext">The operating context to use</param>
        /// <param name="refactoringSession">refactoring logic for the client using this task</param>
        /// <returns>List of refactoring targets</returns>
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                IList<IFoundUsage> foundUsages = UsageFinderService.Current.FindExternalReferenceUsages(new ExternalReferenceUsageSearchCriterion(ExternalReferenceDefinition), openModelDefinitions, operatingContext, refactoringSession);

                // Process node and parameter usages inside processes owned by a data transfer that
                // this reference originates are left out of the list. The data transfer and its
                // processes are matched as whole targets instead.
                IList<IFoundUsage> excludeExternalProcessUsages = GetProcessesRelatedToExternalReference(foundUsages);

                // Except uses the default equality of IFoundUsage, so dropping a usage relies on
                // it being the same instance (or an equal one) as in foundUsages.
                IEnumerable<IFoundUsage> idelsUsages = foundUsages.Except(excludeExternalProcessUsages);

                // Unlike the external process task, ShouldRemove here selects by default only
                // items owned by this reference. Every other usage starts unselected.
                return CreateRefactoringTargets(idelsUsages.ToList(), found => new RefactoringTargetUsage(found, ShouldRemove));
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding refactoring targets for removing the external reference [{0}]", ExternalReferenceDefinition);
                throw;
            }
        }

        /// <summary>
        /// Perform the refactoring using a single transaction
        /// </summary>
        /// <param name="openModelDefinitions">List of model definitions currently open in renravel</param>
        /// <param name="operatingContext">The operating context to use</param>
        /// <param name="availableTargets">List of target controls that are available for refactoring</param>
        /// <param name="refactoringSession">refactoring logic for the client using this task</param>
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            AddRemovalTargets(availableTargets, refactoringSession);
        }

        /// <summary>
        /// gets the processes within data transfer definition that references the external reference to be removed.
        /// </summary>
        /// <param name="foundUsages"> The lists of references found.</param>
        /// <returns></returns>
        private IList<IFoundUsage> GetProcessesRelatedToExternalReference(IList<IFoundUsage> foundUsages)
        {
            List<IFoundUsage> processToBeExclude = new List<IFoundUsage>();

            // Only process node and parameter locations are checked. A usage of any other location
            // type is never excluded.
            var dataTransferFoundUsages = foundUsages.Where(usage =>
                 usage.UsageLocation.LocationType == UsageLocationType.ProcessNode
                 || usage.UsageLocation.LocationType == UsageLocationType.ProcessParameter);

            foreach (var usage in dataTransferFoundUsages)
            {
                IProcessDefinition processDefinition = usage.UsageLocation.ModelDefinition as IProcessDefinition;

                if (processDefinition != null)
                {
                    // A process counts only when its direct Owner is a data transfer definition.
                    // Deeper nesting is not followed.
                    IDataTransferDefinition dataTransferDefinition = processDefinition.Owner as IDataTransferDefinition;

                    if (dataTransferDefinition != null && Equals(dataTransferDefinition.Originator, ExternalReferenceDefinition))
                    {
                        processToBeExclude.Add(usage);
                    }
                }
            }

            return processToBeExclude;
        }

        /// <summary>
        /// Ensures to bind proper model definitions based on usage.
        /// </summary>
        /// <param name="o">The found usage.</param>
        /// <returns></returns>
        private bool ShouldRemove(IFoundUsage o)
        {
            // The reference definition's own entry is selected by default.
            if (o.UsageLocation.LocationType == UsageLocationType.ExternalReferenceDefinition && Equals(o.UsageLocation.ModelDefinition, ExternalReferenceDefinition))
            {
                return true;
            }

            // Each rule that follows selects an item only when it traces back to this exact
            // reference, compared with object.Equals. Anything linked to a different reference
            // stays unselected.
            if (o.UsageLocation is ExternalReferenceResourceUsageLocation location && object.Equals(location.ExternalReferenceDefinition, ExternalReferenceDefinition))
            {
                // Check if the usage is a resource of the external reference.
                return true;
            }

            if (o.UsageLocation is ExternalProcessDefinitionUsageLocation processLocation && object.Equals(processLocation.Location.ExternalReference, ExternalReferenceDefinition))
            {
                // Check if the usage is a process of the external reference.
                return true;
            }

            if (o.UsageLocation is DataTransferDefinitionUsageLocation dataTransferLocation && object.Equals(dataTransferLocation.Location.Originator, ExternalReferenceDefinition))
            {
                // Check if the usage is data transfer process of the external reference
                return true;
            }

            // This rule covers a process owned by a data transfer that the reference originates,
            // the same relation used to exclude its node and parameter usages in FindTargets.
            if (o.UsageLocation is ProcessDefinitionUsageLocation processDefinitionLocation
                && processDefinitionLocation.Location.Owner is IDataTransferDefinition dataTransferDefinition
                && Equals(dataTransferDefinition.Originator, ExternalReferenceDefinition))
            {
                // Check if the usage is process resource of data transfer process.
                return true;
            }

            return false;
        }

        #endregion Methods
        #endregion Public members

        /// <summary>
        /// Prepare for removal from the model
        /// </summary>
        /// <param name="availableTargets">List of available targets</param>
        /// <param name="refactoringSession">refactoring logic for the client using this task</param>
        private void AddRemovalTargets(List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            // With a null reference nothing is queued.
            if (ExternalReferenceDefinition != null)
            {
                // add any actionable targets that are a part of the selection.
                foreach (IRefactoringTargetUsage targetUsage in availableTargets.Where(targetUsage => targetUsage.IsActionable() && Include(targetUsage)))
                {
                    // One target can queue both a model and a resource removal. Each is queued
                    // only when it is present.
                    if (targetUsage.TargetModelDefinition != null)
                    {
                        refactoringSession.AddRemoveModelTarget(targetUsage.TargetModelDefinition);
                    }

                    // A resource is queued only when Include accepted the target. Include tests
                    // only IExternalReferenceResource among resources, so a resource attached to
                    // an otherwise matching model target is queued too.
                    if (targetUsage.TargetModelDefinitionResource != null)
                    {
                        refactoringSession.AddRemoveModelResourceTarget(targetUsage.TargetModelDefinitionResource);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether to include targetUsage in refactoring.
        /// </summary>
        /// <param name="o">the refactoring taqrget.</param>
        /// <returns></returns>
        private bool Include(IRefactoringTargetUsage o)
        {
            if (o.TargetModelDefinition != null && o.TargetModelDefinition.ModelType == ModelType.ExternalReference)
            {
                // Include external reference for refactoring.
                return true;
            }

            if (o.TargetModelDefinitionResource is IExternalReferenceResource)
            {
                // determines whether a external reference resource in refactoring.
                return true;
            }

            if (o.TargetModelDefinition is IExternalProcessDefinition)
            {
                // Include external process for refactoring.
                return true;
            }

            if (o.TargetModelDefinition is IDataTransferDefinition)
            {
                // Include data transfer process for refactoring.
                return true;
            }

            // A plain process definition passes only when its owning data transfer was originated
            // by this reference.
            if (o.TargetModelDefinition is IProcessDefinition processDefinition && processDefinition.Owner is IDataTransferDefinition dataTransferDefinition
                 && Equals(dataTransferDefinition.Originator, ExternalReferenceDefinition))
            {
                // Include process resource of data transfer process.
                return true;
            }

            return false;
        }
    }
}

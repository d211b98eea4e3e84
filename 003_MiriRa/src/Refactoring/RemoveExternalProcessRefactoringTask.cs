using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.BoundedContext;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Removes an external process definition. Usages inside process definitions start unselected,
    /// so only the definition itself and usages elsewhere are proposed for removal by default.
    /// </summary>
    public class RemoveExternalProcessRefactoringTask : DestructiveRefactoringTask
    {
        #region Fields (1)

        private IExternalProcessDefinition externalProcessDefinition;

        #endregion Fields

        #region Public members

        #region Properties (3)

        public override string Description => $"Remove external process {externalProcessDefinition.Name}";

        public override bool AllowDirtyModels => false;
        
        /// <summary>
        /// Gets the display name of the refactoring operation, used when displaying an exception dialog
        /// </summary>
        public override string DisplayName => "Remove External Process";

        /// <summary>
        /// got the external process definition that to be removed
        /// </summary>
        public IExternalProcessDefinition ExternalProcessDefinition { get => externalProcessDefinition; private set => externalProcessDefinition = value; }

        #endregion Properties

        #region Constructors (1)

        public RemoveExternalProcessRefactoringTask(IExternalProcessDefinition externalProcessDefinition)
        {
            ExternalProcessDefinition = externalProcessDefinition;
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
                // The search yields only places that use the definition. The definition itself is
                // appended below so it appears in the target list as well.
                IList<IFoundUsage> foundUsages = UsageFinderService.Current.FindExternalProcessUsages(new ExternalProcessUsageSearchCriterion(ExternalProcessDefinition), openModelDefinitions, operatingContext, refactoringSession);

                // Add a copy of the external process definition as a target usage.
                IExternalProcessDefinition externalProcessDefinitionCopy = (IExternalProcessDefinition)ExternalProcessDefinition.Clone();

                // A clone is added as the Self usage, so the target list holds its own copy rather
                // than the live definition this task keeps.
                foundUsages.Add(new ExternalProcessUsage(externalProcessDefinitionCopy, new ExternalProcessDefinitionUsageLocation(externalProcessDefinitionCopy), UsageType.Self));

                // ShouldRemove sets each target's default selection: process definitions start
                // unselected and everything else starts selected.
                return CreateRefactoringTargets(foundUsages, found => new RefactoringTargetUsage(found, ShouldRemove));

            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "finding refactoring targets for removing the external process [{0}]", ExternalProcessDefinition);
                // The exception is logged with the definition's name for context and then rethrown
                // unchanged, so callers still see the failure.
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

        #endregion Methods
        #endregion Public members

        /// <summary>
        /// Prepare for removal from the model
        /// </summary>
        /// <param name="availableTargets">List of available targets</param>
        /// <param name="refactoringSession">refactoring logic for the client using this task</param>
        private void AddRemovalTargets(List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            // With a null definition nothing is queued. Description would still throw on a null
            // definition, so this check guards only the removal step.
            if (ExternalProcessDefinition != null)
            {
                // add any actionable external process definitions that are a part of the selection.
                foreach (IRefactoringTargetUsage targetUsage in availableTargets.Where(targetUsage => targetUsage.IsActionable() && targetUsage.TargetModelDefinition.ModelType == ModelType.ExternalProcess))
                {
                    // Only targets whose model type is ExternalProcess are queued for removal.
                    // Selected usages in other model types are never removed here.
                    refactoringSession.AddRemoveModelTarget(targetUsage.TargetModelDefinition);
                }
            }
        }

        /// <summary>
        /// Checks the refactoring target usage defaults to false if processes are involved.
        /// </summary>
        /// <param name="o">The refactoring target usage.</param>
        /// <returns></returns>
        private bool ShouldRemove(IFoundUsage o)
        {
            // Usages located in a process definition default to not removed, so the user has to
            // opt in before process content is touched.
            if (o.UsageLocation.ModelDefinition is IProcessDefinition)
            {
                return false;
            }

            return true;
        }
    }
}

using Renravel.Common;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Process;
using MiriRa.WebService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace MiriRa.Refactoring
{
    /// <summary>
    //  The class for finding new delete targets
    /// </summary>
    public class RemoveServiceProcessRefactoringTask : DestructiveRefactoringTask
    {

        #region Properties

        /// <summary>
        /// Gets the description of the refactoring.
        /// </summary>
        public override string Description => $"Remove service process {ServiceProcessDefinition.Name}";

        /// <summary>
        /// Gets or sets a value indicating whether refactoring targets for modified models are allowed to be treated
        /// </summary>
        public override bool AllowDirtyModels => false;

        /// <summary>
        /// Gets the display name of the refactoring.
        /// </summary>
        public override string DisplayName => "Remove Service Process";

        /// <summary>
        /// Gets the service process definition
        /// </summary>
        public IServiceProcessDefinition ServiceProcessDefinition { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RemoveServiceProcessRefactoringTask"/> class.
        /// </summary>
        /// <param name="serviceProcessDefinition">The service process.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RemoveServiceProcessRefactoringTask(IServiceProcessDefinition serviceProcessDefinition) => ServiceProcessDefinition = serviceProcessDefinition;

        #endregion

        #region Methods

        /// <summary>
        /// Finds the refactoring targets.
        /// </summary>
        /// <param name="openModelDefinitions">The open model definitions which are relevant for the refactoring.</param>
        /// <param name="operatingContext">The operation context.</param>
        /// <param name="refactoringSession">The refactoring session.</param>
        /// <returns>
        /// A list of refactoring targets.
        /// </returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                var processUsageSearchCriterion = new ServiceProcessUsageSearchCriterion(ServiceProcessDefinition);
                var foundUsages = UsageFinderService.Current.FindServiceProcessUsages(processUsageSearchCriterion, openModelDefinitions, operatingContext, refactoringSession);

                // A clone of the service process is added as a self usage, so the definition
                // itself becomes a remove target along with its users.
                var selfUsage = (IWebServiceProcessDefinition)ServiceProcessDefinition.Clone();
                foundUsages.Add(new ServiceProcessUsage(selfUsage, new ServiceProcessDefinitionUsageLocation(selfUsage), UsageType.Self));

                // Each usage's actionability is decided by Process(IFoundUsage).
                return CreateRefactoringTargets(foundUsages, usage => new RefactoringTargetUsage(usage, Process));
            }
            catch (Exception ex)
            {
                // Logged with the service process for context, then rethrown unchanged.
                ExceptionLogger.LogException(ex, "finding refactoring targets for removing the service process [{0}]", ServiceProcessDefinition);
                throw;
            }
        }

        /// <summary>
        /// Performs the refactoring operation
        /// </summary>
        /// <param name="openModelDefinitions">The open model definitions which are relevant for the refactoring.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="availableTargets">The currently available targets.</param>
        /// <param name="refactoringSession">The model definition refactoring session.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession) => Process(availableTargets, refactoringSession);

        /// <summary>
        /// Usages found inside process definitions are built as non-actionable, so processes that
        /// call the service are listed but not changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool Process(IFoundUsage foundUsage)
        {
            if (foundUsage.UsageLocation.ModelDefinition is IProcessDefinition)
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Process(List<IRefactoringTargetUsage> foundUsages, ModelDefinitionRefactoringSession refactoringSession)
        {
            // With no service process there is nothing to remove, so no targets are registered.
            if (ServiceProcessDefinition != null)
            {
                foreach (var targetUsage in foundUsages.Where(currentUsage => currentUsage.IsActionable()))
                {
                    // Only service process models are removed; actionable usages of other kinds
                    // are left as they are.
                    if (targetUsage.TargetModelDefinition is IServiceProcessDefinition)
                    {
                        refactoringSession.AddRemoveModelTarget(targetUsage.TargetModelDefinition);
                    }
                }
            }
        }

        #endregion
    }
}

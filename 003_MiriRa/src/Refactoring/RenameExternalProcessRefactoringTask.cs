using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.ExternalService;


namespace MiriRa.Refactoring
{

    /// <summary>
    /// Represents the task of renaming an external process.
    /// </summary>
    public class RenameExternalProcessRefactoringTask : RefactoringTask 
    {
        private readonly IExternalProcessDefinition externalProcessDefinition;


        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public override string DisplayName
        {
            get
            {
                return "Rename external process";
            }
        }


        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
                // Both names are read at call time, and since their setters are private they stay
                // as they were at construction.
                return string.Format("Rename external process from {0} to {1}", OldExternalProcessName, NewExternalProcessName);
            }
        }


        /// <summary>
        /// Gets the new name of the external process.
        /// </summary>
        /// <value>The new name of the external process.</value>
        public string NewExternalProcessName
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the old name of the external process.
        /// </summary>
        /// <value>The old name of the external process.</value>
        public string OldExternalProcessName
        {
            get;
            private set;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RenameExternalProcessRefactoringTask"/> class.
        /// </summary>
        /// <param name="externalProcessDefinition">The external process definition.</param>
        /// <param name="oldExternalProcessName">Old external process name.</param>
        /// <param name="newExternalProcessName">New external process name.</param>
        public RenameExternalProcessRefactoringTask([NotNull] IExternalProcessDefinition externalProcessDefinition, [NotNull] string oldExternalProcessName, [NotNull] string newExternalProcessName)
        {
            // Only the new name is checked for emptiness; the old name is kept as given and is
            // used only in the description and in log messages.
            Guard.NullArgument(externalProcessDefinition, "externalProcessDefinition");
            Guard.EmptyArgument(newExternalProcessName, "newExternalProcessName");

            // The definition is kept for the usage search, while the two names are kept only for
            // display and logging.
            this.externalProcessDefinition = externalProcessDefinition;
            OldExternalProcessName = oldExternalProcessName;
            NewExternalProcessName = newExternalProcessName;
        }


        /// <summary>
        /// Finds the targets.
        /// </summary>
        /// <param name="openModelDefinitions">The open model definitions.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="refactoringSession">The refactoring session.</param>
        /// <returns>The targets to update as a result of the refactoring.</returns>
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // Usages are searched by the definition object rather than by
                // OldExternalProcessName, so the stored old name never affects which targets are
                // found.
                var externalProcessUsages = UsageFinderService.Current.FindExternalProcessUsages(new ExternalProcessUsageSearchCriterion(externalProcessDefinition), openModelDefinitions, operatingContext, refactoringSession);
                // Every usage found becomes a DefaultRefactoringTargetUsage; the conversion and
                // any filtering are left to CreateRefactoringTargets in the base class.
                return CreateRefactoringTargets(externalProcessUsages, x => new DefaultRefactoringTargetUsage(x));
            }
            catch (Exception exception)
            {
                // The failure is logged with the old name for context and then rethrown unchanged,
                // so the caller still sees the original exception and stack trace.
                ExceptionLogger.LogException(exception, "finding targets for renaming external process [{0}]", OldExternalProcessName);
                throw;
            }
        }


        /// <summary>
        /// Performs the refactoring.
        /// </summary>
        /// <param name="openModelDefinitions">The open model definitions.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="availableTargets">The available targets.</param>
        /// <param name="refactoringSession">The refactoring session.</param>
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
        }
    }
}

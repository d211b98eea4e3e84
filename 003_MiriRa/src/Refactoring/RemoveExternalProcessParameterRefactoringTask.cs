/*
 * Describes removal of one parameter from an external process definition. The constructor guards
 * all three arguments. The parameter name and identifier, together with the source process, form
 * the usage search criterion. FindTargets wraps every found usage as a target whose per-usage
 * predicate returns false, and logs and rethrows any failure.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.ExternalService;

namespace MiriRa.Refactoring
{
    public class RemoveExternalProcessParameterRefactoringTask : RefactoringTask
    {
        /// <summary>
        /// It has no public property and is read only in FindTargets, where it goes into the search
        /// criterion beside the parameter name.
        /// </summary>
        private readonly Identifier parameterId;

        public override string DisplayName => "Remove external process parameter";

        public override string Description => $"Remove {ParameterName} from {SourceExternalProcess.DisplayName}";

        public IExternalProcessDefinition SourceExternalProcess { get; private set; }

        public string ParameterName { get; private set; }

        public RemoveExternalProcessParameterRefactoringTask([NotNull] IExternalProcessDefinition sourceExternalProcess, [NotNull] string parameterName,
            [NotNull] Identifier parameterId)
        {
            Guard.NullArgument(sourceExternalProcess, nameof(sourceExternalProcess));
            Guard.EmptyArgument(parameterName, nameof(parameterName));
            Guard.NullArgument(parameterId, nameof(parameterId));
            SourceExternalProcess = sourceExternalProcess;
            ParameterName = parameterName;
            this.parameterId = parameterId;
        }

        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                var foundUsages = UsageFinderService.Current.FindExternalProcessParameterUsages(new ExternalProcessParameterUsageSearchCriterion(SourceExternalProcess, ParameterName, parameterId), openModelDefinitions, operatingContext, refactoringSession);
                // The predicate _ => false gives each usage the same false result, whatever its
                // location.
                return CreateRefactoringTargets(foundUsages, foundUsage => new RefactoringTargetUsage(foundUsage, _ => false));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding targets for renaming parameter [{0}] on [{1}]", ParameterName, SourceExternalProcess);
                // After logging with the parameter name and source process, throw rethrows the
                // caught exception unchanged, keeping its stack trace.
                throw;
            }
        }

        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            
        }
    }
}

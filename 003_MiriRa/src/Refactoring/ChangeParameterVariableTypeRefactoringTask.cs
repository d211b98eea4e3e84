/*
 * Describes a refactoring that changes the variable type of a process parameter. The constructor
 * stores the source process, parameter name, old and new types and identifier. FindTargets looks
 * up usages of that parameter across the open model definitions through the shared usage finder
 * service and wraps each one as a refactoring target. Any failure during the search is logged with
 * the parameter and process and then rethrown to the caller.
 */
using Renravel.Common;
using System;
using System.Collections.Generic;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.VariableDefinition;

namespace MiriRa.Refactoring
{
    public class ChangeParameterVariableTypeRefactoringTask : RefactoringTask
    {
        /// <summary>
        /// Used only to build the usage search criterion in FindTargets.
        /// </summary>
        private readonly Identifier _parameterId;

        public override string DisplayName => "Change parameter variable type";
        /// <summary>
        /// Built on each read from the current properties, so it shows the stored types and the
        /// process's display name as they are at that moment.
        /// </summary>
        public override string Description => $"Change {ParameterName} from {VariableType} to {NewVariableType} on {SourceProcess.DisplayName}";

        public IProcessDefinition SourceProcess { get; private set; }
        public string ParameterName { get; private set; }
        public VariableType VariableType { get; private set; }
        public VariableType NewVariableType { get; private set; }

        public ChangeParameterVariableTypeRefactoringTask([NotNull] IProcessDefinition sourceProcess, [NotNull] string parameterName,
            VariableType variableType, VariableType newVariableType, [NotNull] Identifier parameterId)
        {
            Guard.NullArgument(sourceProcess, nameof(sourceProcess));
            Guard.EmptyArgument(parameterName, nameof(parameterName));

            SourceProcess = sourceProcess;
            ParameterName = parameterName;
            VariableType = variableType;
            NewVariableType = newVariableType;

            _parameterId = parameterId;
        }

        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // The search goes through the process-wide UsageFinderService.Current instance,
                // passing the open models, context and session unchanged; the criterion bundles
                // the process, name and identifier.
                var foundUsages = UsageFinderService.Current.FindParameterUsages(
                    new ParameterUsageSearchCriterion(SourceProcess, ParameterName, _parameterId), openModelDefinitions, operatingContext,
                    refactoringSession);

                // Each found usage is wrapped in a RefactoringTargetUsage whose second argument is
                // a predicate returning false for every usage, and the base
                // CreateRefactoringTargets builds the returned list.
                return CreateRefactoringTargets(foundUsages, foundUsage => new RefactoringTargetUsage(foundUsage, usage => false));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding targets for changing variable type of parameter [{0}] on [{1}]", ParameterName, SourceProcess);
                // A bare throw rethrows the original exception with its stack trace, so the caller
                // still sees the failure after it has been logged.
                throw;
            }
        }

        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
        }
    }
}

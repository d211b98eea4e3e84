/*
 * Describes a refactoring that changes the type of a parameter on a service process. The
 * constructor guards and stores the service process, parameter name, old and new type definitions
 * and identifier. FindTargets asks the shared usage finder for usages of that service parameter in
 * the open models and wraps each as a target, logging and rethrowing on failure. Description
 * renders both types through GetTypeName, which spells list types by their item type.
 */
using Renravel.Common;
using System;
using System.Collections.Generic;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ChangeServiceParameterTypeRefactoringTask : RefactoringTask
    {
        /// <summary>
        /// Used only to build the search criterion in FindTargets.
        /// </summary>
        private readonly Identifier _parameterId;

        public override string DisplayName => "Change service parameter type";
        /// <summary>
        /// Recomputed on each read; for example, changing Amount from a type named Text to a list
        /// of Customer reads "Change type of Amount from Text to Customer list on" followed by the
        /// service's display name.
        /// </summary>
        public override string Description => $"Change type of {ParameterName} from {GetTypeName(ParameterType)} to {GetTypeName(NewParameterType)} on {SourceServiceProcess.DisplayName}";

        public IServiceProcessDefinition SourceServiceProcess { get; private set; }
        public string ParameterName { get; private set; }
        public ITypeDefinition ParameterType { get; private set; }
        public ITypeDefinition NewParameterType { get; private set; }

        public ChangeServiceParameterTypeRefactoringTask([NotNull] IServiceProcessDefinition sourceServiceProcess, [NotNull] string parameterName, [NotNull] ITypeDefinition parameterType,
            [NotNull] ITypeDefinition newParameterType, [NotNull] Identifier parameterId)
        {
            Guard.NullArgument(sourceServiceProcess, nameof(sourceServiceProcess));
            Guard.EmptyArgument(parameterName, nameof(parameterName));
            Guard.NullArgument(parameterType, nameof(parameterType));
            Guard.NullArgument(newParameterType, nameof(newParameterType));
            // All five arguments are checked before any property is set.
            Guard.NullArgument(parameterId, nameof(parameterId));

            SourceServiceProcess = sourceServiceProcess;
            ParameterName = parameterName;
            ParameterType = parameterType;
            NewParameterType = newParameterType;
            _parameterId = parameterId;
        }

        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // Same search shape as the process-parameter task, but through
                // FindServiceParameterUsages with a service-specific criterion of process, name
                // and identifier.
                var foundUsages = UsageFinderService.Current.FindServiceParameterUsages(new ServiceParameterUsageSearchCriterion(SourceServiceProcess, ParameterName, _parameterId), openModelDefinitions, operatingContext, refactoringSession);
                // The second constructor argument is a predicate that returns false for every
                // usage; the base CreateRefactoringTargets turns the wrapped usages into the
                // result.
                return CreateRefactoringTargets(foundUsages, foundUsage => new RefactoringTargetUsage(foundUsage, usage => false));
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex,
                    "finding targets for changing type of parameter [{0}] on [{1}]", ParameterName, SourceServiceProcess);
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
        }

        /// <summary>
        /// Formats a type for Description: a ListTypeDefinition becomes its item type's name
        /// followed by " list", and anything else uses its own Name. Only one level is unwrapped,
        /// so for a list of lists the item part is the inner list's Name.
        /// </summary>
        private string GetTypeName(ITypeDefinition definition)
        {
            if (definition is ListTypeDefinition list)
            {
                return $"{list.ListItemTypeDefinition.Name} list";
            }
            else
            {
                return definition.Name;
            }
        }
    }
}

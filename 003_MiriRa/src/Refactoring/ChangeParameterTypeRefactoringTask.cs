/*
 * Gathers every use of one parameter of a process definition, so each can become a target for
 * changing the parameter's type. The constructor rejects a null process, null types, a null
 * identifier and an empty parameter name, then stores them. FindTargets asks the usage finder for
 * parameter usages that match the process, name and identifier. Unlike the member-based tasks, it
 * runs no parent-reference search. Every usage is wrapped in a RefactoringTargetUsage whose
 * predicate returns false. Failures are logged with the parameter and process, then rethrown.
 * GetDisplayName renders list types as "<item> list" for the Description text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    public class ChangeParameterTypeRefactoringTask : RefactoringTask
    {
        #region Construction

        public ChangeParameterTypeRefactoringTask
        (
            [NotNull] IProcessDefinition sourceProcess,
            [NotNull] string parameterName,
            [NotNull] ITypeDefinition parameterType,
            [NotNull] ITypeDefinition newParameterType,
            [NotNull] Identifier parameterId
        )
        {
            Guard.NullArgument(sourceProcess, nameof(sourceProcess));
            Guard.EmptyArgument(parameterName, nameof(parameterName));
            Guard.NullArgument(parameterType, nameof(parameterType));
            Guard.NullArgument(newParameterType, nameof(newParameterType));
            // The identifier is required together with the name because the usage search criterion
            // takes both to pick out the parameter.
            Guard.NullArgument(parameterId, nameof(parameterId));

            SourceProcess = sourceProcess;
            ParameterName = parameterName;
            ParameterType = parameterType;
            NewParameterType = newParameterType;
            this.mParameterId = parameterId;
        }

        #endregion
        #region Public Methods

        public override string DisplayName
        {
            get { return "Change parameter type"; }
        }

        public override string Description
        {
            get
            {
                // With the parameter Amount, an old type Number, a new list type of Number and the
                // process Checkout, this yields "Change type of Amount from Number to Number list
                // on Checkout".
                return string.Format
                (
                    "Change type of {0} from {1} to {2} on {3}",
                    ParameterName,
                    GetDisplayName(ParameterType),
                    GetDisplayName(NewParameterType),
                    SourceProcess.DisplayName
                );
            }
        }

        public IProcessDefinition SourceProcess { get; private set; }

        public string ParameterName { get; private set; }

        /// <summary>
        /// Set once in the constructor and not exposed; its only use is in the parameter search
        /// criterion built by FindTargets.
        /// </summary>
        private readonly Identifier mParameterId;

        public ITypeDefinition ParameterType { get; private set; }

        public ITypeDefinition NewParameterType { get; private set; }

        #endregion
        #region Public Methods

        public override IList<IRefactoringTargetUsage> FindTargets
        (
            IList<IModelDefinition> openModelDefinitions,
            IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession
        )
        {
            try
            {
                // The search matches on the process, the parameter name and mParameterId, so only
                // usages of this specific parameter are returned.
                var usagesForNewParameterType =
                    UsageFinderService.Current.FindParameterUsages
                    (
                        new ParameterUsageSearchCriterion
                        (
                            SourceProcess,
                            ParameterName,
                            mParameterId
                        ),
                        openModelDefinitions,
                        operatingContext,
                        refactoringSession
                    );

                // The found usages are passed straight through with no extra merging, and each
                // target's predicate returns false whatever usage it receives.
                return CreateRefactoringTargets
                        (
                            usagesForNewParameterType,
                            foundUsage =>
                                new RefactoringTargetUsage
                                (
                                    foundUsage,
                                    usage => false
                                )
                        );
            }
            catch (Exception ex)
            {
                // The logged message names the parameter and the source process; the bare throw
                // after it keeps the original exception and its stack trace.
                ExceptionLogger.LogException
                (
                    ex,
                    "finding targets for changing type of parameter [{0}] on [{1}]",
                    ParameterName,
                    SourceProcess
                );

                throw;
            }
        }

        #endregion
        #region Implementation of PerformRefactoring

        protected override void PerformRefactoring
        (
            IList<IModelDefinition> openModelDefinitions,
            IOperatingContext operatingContext,
            List<IRefactoringTargetUsage> availableTargets,
            ModelDefinitionRefactoringSession refactoringSession
        )
        {
        }

        #endregion
        #region Private methods

        /// <summary>
        /// A ListTypeDefinition is described by its item type, so a list of Number reads "Number
        /// list". Any other type definition is described by its own Name.
        /// </summary>
        private string GetDisplayName(ITypeDefinition o)
        {
            var list = o as ListTypeDefinition;
            if (list == null)
            {
                return o.Name;
            }
            else
            {
                return string.Format("{0} list", list.ListItemTypeDefinition.Name);
            }
        }

        #endregion
    }
}

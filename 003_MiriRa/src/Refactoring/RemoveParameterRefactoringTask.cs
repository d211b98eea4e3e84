using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Lists every usage of a process parameter, with each target starting unselected.
    /// PerformRefactoring has an empty body, so running this task queues no changes.
    /// </summary>
    public class RemoveParameterRefactoringTask : RefactoringTask
    {
        #region Fields (3)

        private readonly Identifier parameterId;
        private IProcessDefinition sourceProcess;
        private string parameterName;

        #endregion Fields

        #region Public members

        #region Properties (3)

        public override string DisplayName => "Remove parameter";

        public override string Description => $"Remove {ParameterName} from {SourceProcess.DisplayName}";

        public IProcessDefinition SourceProcess { get => sourceProcess; private set => sourceProcess = value; }

        public string ParameterName { get => parameterName; private set => parameterName = value; }

        #endregion Properties

        #region Constructors (1)

        public RemoveParameterRefactoringTask([NotNull] IProcessDefinition sourceProcess, [NotNull] string parameterName, Identifier parameterId)
        {
            // Both guards run before any field is set, so an invalid argument leaves no partly
            // built task. parameterId is not checked.
            Guard.NullArgument(sourceProcess, "sourceProcess");
            Guard.EmptyArgument(parameterName, "parameterName");

            SourceProcess = sourceProcess;
            ParameterName = parameterName;
            this.parameterId = parameterId;
        }

        #endregion Constructors
        
        #region Methods (2)

        /// <summary>
        /// Find the targets that will be affected by the refactoring task
        /// </summary>
        /// <param name="openModelDefinitions">List of model definitions currently open in SOX</param>
        /// <param name="operatingContext">The operating context to use</param>
        /// <param name="refactoringSession">refactoring logic for the client using this task</param>
        /// <returns>List of refactoring targets</returns>
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // The search criterion carries the parameter's name and its id together, so the
                // search can match on either.
                IList<IFoundUsage> foundParameterUsages = UsageFinderService.Current.FindParameterUsages(new ParameterUsageSearchCriterion(SourceProcess, ParameterName, parameterId), openModelDefinitions, operatingContext, refactoringSession);
                
                // Every target starts unselected because the selection callback always returns
                // false.
                return CreateRefactoringTargets(foundParameterUsages, foundUsage => new RefactoringTargetUsage(foundUsage, usage => false));
            }
            catch (Exception e)
            {
                // The logged message says "renaming" even though this task removes the parameter.
                // Keep that in mind when searching logs.
                ExceptionLogger.LogException(e, "finding targets for renaming parameter [{0}] on [{1}]", ParameterName, SourceProcess);
                throw;
            }
        }

        /// <summary>
        /// Perform the refactoring using a single transaction
        /// </summary>
        /// <param name="openModelDefinitions">List of model definitions currently open in SOX</param>
        /// <param name="operatingContext">Operating context to use</param>
        /// <param name="availableTargets">List of target controls that are available for refactoring</param>
        /// <param name="refactoringSession">refactoring logic for the client using this task</param>
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
        }

        #endregion Methods
        #endregion Public members
    }
}

/*
 * Declares a refactoring task: display and warning text, a flag for dirty models, and two
 * operations over the open model definitions in an operating context, one finding targets and one
 * applying the change.
 */
using System.Collections.Generic;
using Renravel.Common.Attribute;
using MiriRa.BoundedContext;
using MiriRa.Common;

namespace MiriRa.Refactoring
{
    public interface IRefactoringTask
    {
        string Description { get; }
        string DisplayName { get; }
        bool AllowDirtyModels { get; }
        string RefactoringWarning { get; }

        void ApplyRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession);

        /// <summary>
        /// Only here is the session marked as possibly null.
        /// </summary>
        IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            [CanBeNull] ModelDefinitionRefactoringSession refactoringSession);
    }
}

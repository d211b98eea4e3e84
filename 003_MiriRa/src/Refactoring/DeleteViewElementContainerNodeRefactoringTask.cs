/*
 * Describes deleting a shape from a view diagram. FindTargets gathers usages of the node from two
 * sources, the shared usage finder's container-node search and a
 * SerializableViewElementUsageFinderHelper built from the same node and inputs. It merges them
 * into one list and wraps each as a refactoring target. Errors are logged with the node and
 * rethrown.
 */
using Renravel.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
    public class DeleteViewElementContainerNodeRefactoringTask : RefactoringTask
    {
        public override string DisplayName => $"Delete Shape";
        public override string Description => $"Delete {ViewDiagramNode.Name}";

        /// <summary>
        /// The setter is public, so the node read by Description and FindTargets can be replaced
        /// after construction; only the constructor's value goes through the guard.
        /// </summary>
        public ViewDiagramNode ViewDiagramNode { get; set; }

        public DeleteViewElementContainerNodeRefactoringTask([NotNull] ViewDiagramNode viewDiagramNode)
        {
            Guard.NullArgument(viewDiagramNode, nameof(viewDiagramNode));
            ViewDiagramNode = viewDiagramNode;
        }

        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                var foundUsages = UsageFinderService.Current.FindViewElementContainerNodeUsages(
                    new ViewElementContainerNodeUsageSearchCriterion(ViewDiagramNode),
                    openModelDefinitions, operatingContext, refactoringSession);

                var helper = new SerializableViewElementUsageFinderHelper(ViewDiagramNode, openModelDefinitions, operatingContext, refactoringSession);
                var serializableUsages = helper.FindSerializableUsages();
                // Serializable usages are appended after the finder's results, so those stay first
                // in the combined list; the Any check skips AddRange when the helper found
                // nothing.
                if (serializableUsages.Any())
                {
                    foundUsages.AddRange(serializableUsages);
                }

                // Each usage gets a predicate that returns false for every usage.
                return CreateRefactoringTargets(foundUsages, foundUsage => new RefactoringTargetUsage(foundUsage, usage => false));
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "finding targets for deleting shape [{0}].", ViewDiagramNode);

                throw;
            }
        }

        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
            List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
        }
    }
}

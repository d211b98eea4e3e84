/*
 * Renames a view diagram node (a shape) across the open model definitions as a refactoring task.
 * FindTargets collects usages from the usage finder service, adds serialized usages found by a
 * helper, and wraps each one in a default target. PerformRefactoring then runs a
 * RenameViewElementContainerNodeUsageVisitor over each actionable target and registers that
 * target's model definition with the session for update. The visitor only ever receives
 * NewNodeName; NodeName is used only for the description and for log messages.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.Common;
    using MiriRa.BoundedContext;
    using MiriRa.View;
    public class RenameViewElementContainerNodeRefactoringTask : RefactoringTask
    {
        #region Fields, Properties
        private ViewDiagramNode viewDiagramNode;
        private string nodeName;
        private string newNodeName;
        public override string DisplayName
        {
            get
            {
                return "Rename Shape";
            }
        }
        public override string Description
        {
            get
            {
                return $"Rename {NodeName} to {NewNodeName}";
            }
        }
        public ViewDiagramNode ViewDiagramNode
        {
            get
            {
                return viewDiagramNode;
            }
            set
            {
                viewDiagramNode = value;
            }
        }
        public string NodeName
        {
            get
            {
                return nodeName;
            }
            private set
            {
                nodeName = value;
            }
        }
        public string NewNodeName
        {
            get
            {
                return newNodeName;
            }
            private set
            {
                newNodeName = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Guard checks reject an empty old or new name and a null node before any state is set.
        /// The two names are never compared, so a rename to the same name still produces a task.
        /// </summary>
        public RenameViewElementContainerNodeRefactoringTask([NotNull] string memberName, [NotNull] string newMemberName, ViewDiagramNode viewDiagramNode)
        {
            Guard.EmptyArgument(memberName, nameof(memberName));
            Guard.EmptyArgument(newMemberName, nameof(newMemberName));
            Guard.NullArgument(viewDiagramNode, nameof(viewDiagramNode));
            NodeName = memberName;
            NewNodeName = newMemberName;
            ViewDiagramNode = viewDiagramNode;
        }
        #endregion
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // The criterion is built from the node object, not from NodeName, so the search is
                // driven by the node itself.
                IList<IFoundUsage> foundUsages = UsageFinderService.Current.FindViewElementContainerNodeUsages(new ViewElementContainerNodeUsageSearchCriterion(ViewDiagramNode), openModelDefinitions, operatingContext, refactoringSession);
                var serializableUsageFinder = new SerializableViewElementUsageFinderHelper(ViewDiagramNode, openModelDefinitions, operatingContext, refactoringSession);
                var serializableUsages = serializableUsageFinder.FindSerializableUsages();
                // Serialized usages are appended to foundUsages so both sources turn into one list
                // of targets; the Any check only skips AddRange when the helper found nothing.
                if (serializableUsages.Any())
                {
                    foundUsages.AddRange(serializableUsages);
                }

                return CreateRefactoringTargets(foundUsages, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
            }
            catch (Exception ex)
            {
                // The failure is logged with the old name and the node, then rethrown with a bare
                // throw so the caller still receives the original exception and stack trace.
                Renravel.Common.ExceptionLogger.LogException(ex, "finding targets for renaming shape [{0}] on shape [{1}].", NodeName, ViewDiagramNode);
                throw;
            } 
        }
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            var namedViewElementUsageGetRenameVisitor = new RenameViewElementContainerNodeUsageVisitor(NewNodeName, refactoringSession);
            // Targets that are not actionable are neither visited nor registered, so their model
            // definitions stay as they were.
            foreach (IRefactoringTargetUsage targetUsage in availableTargets.Where(usage => usage.IsActionable()))
            {
                targetUsage.Usage.Accept(namedViewElementUsageGetRenameVisitor);
                // The target's model definition is registered after every Accept call, whether or
                // not the visitor changed anything for that usage.
                refactoringSession.AddUpdateModelTarget(targetUsage.TargetModelDefinition);
            }
        }
    }
}

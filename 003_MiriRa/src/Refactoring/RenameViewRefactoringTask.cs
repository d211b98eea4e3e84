/*
 * Renames a view and rewrites the references to it, but only inside business rule models.
 * FindTargets asks the usage finder service for usages of the stored view definition and wraps
 * each one as a default target. PerformRefactoring keeps the actionable targets whose model
 * definition has the BusinessRule model type and applies a RenameViewUsageVisitor to each of them.
 * The text written into each reference is the view's group name followed directly by the new view
 * name.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Renravel.Common.Attribute;
    using Renravel.Common.Utility;
    using MiriRa.Common;
    using MiriRa.BoundedContext;
    using MiriRa.View;

    public class RenameViewRefactoringTask : RefactoringTask
    {
        #region Fields, Properties
        private readonly IViewDefinition oldViewDefinition;
        private string newViewName;
        private string oldViewName;
        public override string DisplayName
        {
            get
            {
                return "Rename view";
            }
        }
        public override string Description
        {
            get
            {
                return $"Rename view from {OldViewName} to {NewViewName}";
            }
        }

        public string NewViewName
        {
            get
            {
                return this.newViewName;
            }
            private set
            {
                this.newViewName = value;
            }
        }

        public string OldViewName
        {
            get
            {
                return this.oldViewName;
            }
            private set
            {
                this.oldViewName = value;
            }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The view definition and a non-empty new name are required. The old name is not guarded
        /// and is used only in the description and log messages.
        /// </summary>
        public RenameViewRefactoringTask([NotNull] IViewDefinition oldViewDefinition, [NotNull] string oldViewName, [NotNull] string newViewName)
        {
            Guard.NullArgument(oldViewDefinition, nameof(oldViewDefinition));
            Guard.EmptyArgument(newViewName, nameof(newViewName));
            this.oldViewDefinition = oldViewDefinition;
            OldViewName = oldViewName;
            NewViewName = newViewName;
        }
        #endregion

        #region Methods
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                // The search is keyed on the view definition object, so the old name plays no part
                // in which usages are found.
                IList<IFoundUsage> foundUsages = UsageFinderService.Current.FindViewUsages(new ViewUsageSearchCriterion(this.oldViewDefinition), openModelDefinitions, operatingContext, refactoringSession);
                return this.CreateRefactoringTargets(foundUsages, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
            }
            catch (Exception ex)
            {
                Renravel.Common.ExceptionLogger.LogException(ex, "finding targets for renaming view [{0}]", OldViewName);
                throw;
            }
        }

        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            this.RenameAllViewUsages(availableTargets, refactoringSession);
        }

        private void RenameAllViewUsages(List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            foreach (IRefactoringTargetUsage targetUsage in availableTargets.Where(targetUsage => targetUsage.IsActionable()))
            {
                // Targets whose model type is anything other than BusinessRule fall through the
                // switch and are skipped, so their references keep the old name. This method also
                // never registers models with the session; the visitor does that when it changes a
                // reference.
                switch (((IEditableComponent)targetUsage.TargetModelDefinition).ModelType)
                {
                    case Renravel.Common.ModelType.BusinessRule:
                        this.RenameUsage(targetUsage, refactoringSession);
                        break;
                }
            }
        }

        private void RenameUsage(IRefactoringTargetUsage targetUsage, ModelDefinitionRefactoringSession refactoringSession)
        {
            // The view definition must also be an IViewElementContainerDefinition for this cast to
            // succeed. No separator is inserted between the two parts: with GroupName "Sales." and
            // NewViewName "Orders" the visitor writes "Sales.Orders", so any separator has to be
            // part of GroupName. A new visitor is built for each target.
            var renameUsageVisitor = new RenameViewUsageVisitor($"{((IViewElementContainerDefinition)this.oldViewDefinition).GroupName}{NewViewName}", refactoringSession);

            targetUsage.Usage.Accept(renameUsageVisitor);
        }
        #endregion
    }
}

/*
 * Plans removal of a view together with the models that depend on it. FindTargets collects usages
 * of the view and wraps them as targets whose actionability comes from
 * IsActionableRefactoringPredicate. PerformRefactoring then routes each actionable target by its
 * location and model type. Nested view containers and processes owned by the view are scheduled
 * for removal. View element nodes that reference the view lose that dependency, and their model is
 * scheduled for update.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using MiriRa.Common;
using MiriRa.View;
using System.Collections.Generic;
using System.Linq;
using MiriRa.Process;
using MiriRa.WebService;
using MiriRa.BoundedContext;
using Renravel.Common.Utility;

namespace MiriRa.Refactoring
{
	public class RemoveViewRefactoringTask : DestructiveRefactoringTask
	{
		public override string Description
		{
			get { return $"Remove view {ViewDefinition.Name}"; }
		}

		public override bool AllowDirtyModels
		{
			get { return false; }
		}

		public override string DisplayName
		{
			get { return "Remove View"; }
		}

		public IViewDefinition ViewDefinition { get; private set; }

		public RemoveViewRefactoringTask(IViewDefinition viewDefinition)
		{
			ViewDefinition = viewDefinition;
		}

		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				IList<IFoundUsage> foundUsages = UsageFinderService.Current.FindViewUsages(new ViewUsageSearchCriterion(ViewDefinition),
					openModelDefinitions, operatingContext, refactoringSession);

				return CreateRefactoringTargets(foundUsages, CreateRefactoringTarget);
			}
			catch (System.Exception exception)
			{
				ExceptionLogger.LogException(exception, "finding refactoring targets for removing the view [{0}]", ViewDefinition);
				throw;
			}
		}

		private bool IsActionableRefactoringPredicate(IFoundUsage o)
		{
			// the entityView of the view should not be removed as an processNodeEntity is present in a process nodeUsed by the view and must be removed.
			//never remove entityview since it triggers a exception when generating the Runtime
			bool isActionable = true;
			// Entity view usages are rejected before the process check. A usage located in a
			// process is actionable only when that process is owned by this view; a usage anywhere
			// else defaults to actionable.
			if (o is EntityViewUsage)
			{
				return false;
			}

			var processDefinition = o.UsageLocation.ModelDefinition as IProcessDefinition;
			if (processDefinition != null && !processDefinition.Owner.Equals(ViewDefinition))
			{
                isActionable = false;
			}

            return isActionable;
		}

		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
			foreach (var targetUsage in availableTargets.Where(targetUsage => targetUsage.IsActionable()))
			{
				// The container check and the process check are independent, so one target can go
				// through both. The view element node branch runs only for targets whose model
				// type is not Process.
				if (targetUsage.Usage.UsageLocation.LocationType == UsageLocationType.ViewElementContainerDefinition)
				{
					RemoveNestedViewContainerElements(targetUsage, refactoringSession);
				}

				if (targetUsage.TargetModelDefinition.ModelType == ModelType.Process)
				{
					RemoveReferencedInProcesses(targetUsage, refactoringSession);
				}
				else
				{
					if (targetUsage.Usage.UsageLocation.LocationType == UsageLocationType.ViewElementNode)
					{
						RemoveReferencedInViewElementContainerDefinition(targetUsage, refactoringSession);
					}
				}
			}
		}

		/// <summary>
		/// Only a target whose model is itself a view is removed; a container usage in any other
		/// model is left unchanged.
		/// </summary>
		private void RemoveNestedViewContainerElements(IRefactoringTargetUsage o, ModelDefinitionRefactoringSession s)
		{
			// If there are child view containers delete these too (server-side views)
			if (o.TargetModelDefinition is IViewDefinition)
			{
				s.AddRemoveModelTarget(o.TargetModelDefinition);
			}
		}

		private void RemoveReferencedInViewElementContainerDefinition(IRefactoringTargetUsage o, ModelDefinitionRefactoringSession s)
		{
			// The referencing node is edited in memory first, and then its whole model is
			// scheduled for update. A usage whose location is not a ViewElementNodeUsageLocation
			// is skipped.
			var usageLocation = o.Usage.UsageLocation as ViewElementNodeUsageLocation;
			if (usageLocation != null)
			{
                // Remove from the nodeEntity collection
                usageLocation.Location.RemoveDependency(ViewDefinition);
				s.AddUpdateModelTarget(o.TargetModelDefinition);
			}
		}

		private void RemoveReferencedInProcesses(IRefactoringTargetUsage o, ModelDefinitionRefactoringSession s)
		{
			if (ViewDefinition != null)
			{
				var referencingProcessDefinition = o.TargetModelDefinition as IProcessDefinition;
				// A process that references the view but has a different owner is not removed
				// here.
				if (referencingProcessDefinition != null && referencingProcessDefinition.Owner.Equals(ViewDefinition))
				{
					s.AddRemoveModelTarget(referencingProcessDefinition);
				}
			}
		}

		private IRefactoringTargetUsage CreateRefactoringTarget(IFoundUsage o)
		{
			return new RefactoringTargetUsage(o, IsActionableRefactoringPredicate);
		}
	}
}

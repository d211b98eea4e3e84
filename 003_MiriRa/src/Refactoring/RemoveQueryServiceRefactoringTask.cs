/*
 * Removes a query service from the open models in two phases. FindTargets gathers the usages that
 * the usage finder reports for the query service, adds one entry for the definition itself, and
 * wraps each usage in a refactoring target. PerformRefactoring then walks the actionable targets
 * and records changes on the shared refactoring session. Process models among the targets are
 * queued for removal. View element nodes that depend on the query service lose that dependency,
 * and their model is queued for update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Process;
using MiriRa.QueryService;

namespace MiriRa.Refactoring
{
	public class RemoveQueryServiceRefactoringTask : DestructiveRefactoringTask
	{
		public override string DisplayName => "Remove Query Service";

		public override string Description => $"Remove query service {QueryServiceDefinition.Name}";
		
		public IQueryServiceDefinition QueryServiceDefinition { get; private set; }

		public RemoveQueryServiceRefactoringTask(IQueryServiceDefinition queryServiceDefinition)
		{
			QueryServiceDefinition = queryServiceDefinition;
		}

		public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions,
			IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				var refactoringTargetUsages = UsageFinderService.Current.FindQueryServiceUsages(new QueryServiceUsageSearchCriterion(QueryServiceDefinition), openModelDefinitions, operatingContext, refactoringSession);

				// The self entry is built on the result of Clone() rather than on
				// QueryServiceDefinition itself. It is tagged UsageType.Self so it can be told
				// apart from the usages the finder returned.
				var dummyDefinition = (IQueryServiceDefinition) QueryServiceDefinition.Clone();
				refactoringTargetUsages.Add(new QueryServiceUsage(dummyDefinition, new QueryServiceUsageLocation(dummyDefinition), UsageType.Self));

				return CreateRefactoringTargets(refactoringTargetUsages, CreateRefactoringTargetUsage);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding refactoring targets for removing the query service [{0}]",
					QueryServiceDefinition);

				// The logger records which query service failed, and the bare throw then rethrows
				// the original exception with its stack trace intact.
				throw;
			}
		}

		protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext,
			List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
		{
			if (QueryServiceDefinition != null)
			{
				foreach (var refactoringTarget in availableTargets.Where(targetUsage => targetUsage.IsActionable()))
				{
					//we don't want process definitions associated to the query service in the merge list
					if (refactoringTarget.TargetModelDefinition.ModelType == ModelType.Process)
						refactoringSession.AddRemoveModelTarget(refactoringTarget.TargetModelDefinition);

					//handle connectors
					if (refactoringTarget.Usage.UsageLocation.LocationType == UsageLocationType.ViewElementNode)
					{
						// The as-cast yields null if the location is not a
						// ViewElementNodeUsageLocation despite its type tag, and such a target is
						// skipped.
						var viewElementUsageLocation = refactoringTarget.Usage.UsageLocation as ViewElementNodeUsageLocation;

						if (viewElementUsageLocation != null)
						{
							//we cast to dependency because the match criterion in our query for connectors ensures that it will be found since
							// the same query service is being used both as the source of the query service connector and the dependency
							var usage = refactoringTarget.Usage as QueryServiceUsage;

							if (usage != null)
							{
								// Only the dependency on this query service is dropped from the
								// node, and the owning model is then queued as an update target in
								// the session.
								viewElementUsageLocation.Location.RemoveDependency(usage.QueryServiceDefinition);
								refactoringSession.AddUpdateModelTarget(refactoringTarget.TargetModelDefinition);
							}
						}
					}
				}
			}
		}

		private IRefactoringTargetUsage CreateRefactoringTargetUsage(IFoundUsage foundUsage)
		{
			// The predicate accepts usages located at a query service definition or at a view
			// element node, and returns false for every other location type.
			return new RefactoringTargetUsage(foundUsage, usage =>
			{
				if (usage.UsageLocation.LocationType == UsageLocationType.QueryServiceDefinition)
				{
					return true;
				}

				if (usage.UsageLocation.LocationType == UsageLocationType.ViewElementNode)
				{
					return true;
				}

				return false;
			});
		}
	}
}

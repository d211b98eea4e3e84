/*
 * Runs a refactoring in a fixed order: a subclass finds targets, those targets are filtered by
 * version-control status, and then the subclass performs the change on what remains. Any immutable
 * model definition or resource among the remaining targets aborts the run before anything is
 * modified. Errors are logged and rethrown.
 */
namespace MiriRa.Refactoring
{
	using BoundedContext;
	using Common;
	using Renravel.Common;
	using Renravel.Common.Exception;
	using Renravel.Dal.Interface;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;

	public abstract class RefactoringTask : IRefactoringTask
	{
		public abstract string DisplayName { get; }

		public abstract string Description { get; }

		public virtual bool AllowDirtyModels => true;

		public virtual string RefactoringWarning => null;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ApplyRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				var targets = FindTargets(openModelDefinitions, operatingContext, refactoringSession);
				// With no targets, neither the version-control lookup nor PerformRefactoring runs.
				if (targets.Count > 0)
				{
					var availableTargets = GetAvailableTargets(targets);

					// Only available targets are checked, so an immutable model whose target was
					// filtered out as unavailable does not block the refactoring.
					if (availableTargets.Any(target => target.TargetModelDefinition != null && target.TargetModelDefinition.IsImmutable) ||
						availableTargets.Any(target => target.TargetModelDefinitionResource != null && target.TargetModelDefinitionResource.IsImmutable))
					{
						throw new InvalidStateException("Cannot modify one or more immutable models.");
					}

					PerformRefactoring(openModelDefinitions, operatingContext, availableTargets, refactoringSession);
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "applying refactoring");
				throw;
			}
		}

		public abstract IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession);

		protected abstract void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession);

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected IList<IRefactoringTargetUsage> CreateRefactoringTargets(IList<IFoundUsage> foundUsages, Func<IFoundUsage, IRefactoringTargetUsage> refactoringTargetFactory)
		{
			var refactoringTargets = new List<IRefactoringTargetUsage>();
			// Empty input yields an empty list, and each usage maps to one target in input order.
			if (foundUsages.IsNotEmpty())
			{
				foreach (var usage in foundUsages)
				{
					var target = refactoringTargetFactory(usage);
					refactoringTargets.Add(target);
				}
			}

			return refactoringTargets;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected List<IRefactoringTargetUsage> GetAvailableTargets(IList<IRefactoringTargetUsage> refactoringTargets)
		{
			var versionControlStatuses = RefactoringService.Current.RetrieveVersionControlStatuses(refactoringTargets);
			var availableTargets = new List<IRefactoringTargetUsage>();

			foreach (var target in refactoringTargets)
			{
				VersionControlStatusInfo statusInfo;
				// Statuses are looked up by model definition first, and the resource is consulted
				// only when the definition is null or has no status entry. A definition that has a
				// status but is not available is dropped without trying its resource. A target
				// with neither key found is also dropped.
				if (target.TargetModelDefinition != null && versionControlStatuses.TryGetValue(target.TargetModelDefinition, out statusInfo))
				{
					if (IsAvailable(statusInfo))
					{
						availableTargets.Add(target);
					}
				}
				else if (target.TargetModelDefinitionResource != null && versionControlStatuses.TryGetValue(target.TargetModelDefinitionResource, out statusInfo) && IsAvailable(statusInfo))
				{
					availableTargets.Add(target);
				}
			}

			return availableTargets;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected virtual bool IsAvailable(VersionControlStatusInfo status)
		{
			return status.VersionControlStatus.IsAvailable();
		}
	}
}

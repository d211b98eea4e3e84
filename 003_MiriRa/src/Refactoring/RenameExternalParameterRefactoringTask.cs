/*
 * Defines the refactoring step that renames a parameter of an external process, identified by its
 * name and its identifier. FindTargets collects the parameter's usages in the open model
 * definitions through the usage finder and wraps each one as a default target. PerformRefactoring
 * records the external process as the refactoring source. It then applies one rename visitor,
 * which holds the session, to the actionable targets in inheritance order. Targets whose process
 * has no base, or whose base is not itself a target, go first, then targets on processes derived
 * from them, recursively, and any remaining targets last.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.ExternalService;
using MiriRa.Process;

namespace MiriRa.Refactoring
{
	public class RenameExternalParameterRefactoringTask : RefactoringTask
	{
		public override string DisplayName => "Rename parameter";
		public override string Description => string.Format("Rename {0} to {1} on {2}",
			ParameterName, NewParameterName, SourceExternalProcess.DisplayName);

		public IExternalProcessDefinition SourceExternalProcess { get; private set; }
		public string ParameterName { get; private set; }
		public string NewParameterName { get; private set; }
		private readonly Identifier _parameterId;

		public RenameExternalParameterRefactoringTask
		(
			[NotNull] IExternalProcessDefinition sourceProcess,
			[NotNull] string parameterName,
			[NotNull] string newParameterName,
			[NotNull] Identifier parameterId
		)
		{
			Guard.NullArgument(sourceProcess, nameof(sourceProcess));
			Guard.EmptyArgument(parameterName, nameof(parameterName));
			Guard.EmptyArgument(newParameterName, nameof(newParameterName));
			Guard.NullArgument(parameterId, nameof(parameterId));

			SourceExternalProcess = sourceProcess;
			ParameterName = parameterName;
			NewParameterName = newParameterName;
			_parameterId = parameterId;
		}

		public override IList<IRefactoringTargetUsage> FindTargets
		(
			IList<IModelDefinition> openModelDefinitions,
			IOperatingContext operatingContext,
			ModelDefinitionRefactoringSession refactoringSession
		)
		{
			try
			{
				var foundParameterUsages = UsageFinderService.Current.FindExternalProcessParameterUsages
				(
					new ExternalProcessParameterUsageSearchCriterion(
						SourceExternalProcess, ParameterName, _parameterId),
					openModelDefinitions, operatingContext, refactoringSession
				);
				return CreateRefactoringTargets(foundParameterUsages, foundUsage =>
					new DefaultRefactoringTargetUsage(foundUsage));
			}
			catch (System.Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding targets for renaming parameter [{0}] on [{1}]",
					ParameterName, SourceExternalProcess);
				throw;
			}
		}

		protected override void PerformRefactoring
		(
			IList<IModelDefinition> openModelDefinitions,
			IOperatingContext operatingContext,
			List<IRefactoringTargetUsage> availableTargets,
			ModelDefinitionRefactoringSession refactoringSession
		)
		{
			refactoringSession.AddRefactoringSource(SourceExternalProcess);
			var visitor = new RenameParameterUsageVisitor(NewParameterName, refactoringSession);
			// Example: actionable targets on process A (no base), B (base A), C (base B) and a
			// non-process definition D. Only A counts as a parent. The hierarchy walk visits A,
			// then B, then C and returns all three, so the final loop visits only D.
			var childTargets = availableTargets.Where(usage => usage.IsActionable()).ToList();
			var parentTargets = childTargets.Where(target => IsParentUsage(target, childTargets)).ToList();
			var finishedTargets = IterateProcessHierarchy(parentTargets, visitor, childTargets);
			foreach (var target in childTargets.Except(finishedTargets))
			{
				target.Usage.Accept(visitor);
			}
		}

		/// <summary>
		/// Non-process targets never count as parents here, so PerformRefactoring reaches them only
		/// in its final loop.
		/// </summary>
		private bool IsParentUsage(IRefactoringTargetUsage target, List<IRefactoringTargetUsage> otherTargets)
		{
			var processDefinition = target.TargetModelDefinition as IProcessDefinition;
			if (processDefinition != null)
			{
				if (processDefinition.BaseProcessDefinition == null)
				{
					return true;
				}

				// True when no other target sits on the base process, so this process heads its
				// own chain among the targets.
				var inherentsFromDerivedOverrider = otherTargets.All(otherTarget =>
					!otherTarget.TargetModelDefinition.Equals(processDefinition.BaseProcessDefinition));
				if (inherentsFromDerivedOverrider)
				{
					return true;
				}
			}

			return false;
		}

		private bool IsDerivedUsageOfParent(IRefactoringTargetUsage target, IProcessDefinition process)
		{
			if (target.TargetModelDefinition is IProcessDefinition derivedProcess &&
				derivedProcess.BaseProcessDefinition != null &&
				derivedProcess.BaseProcessDefinition.Equals(process))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Works depth-first: each parent is visited before the targets on its directly derived
		/// processes, which are then handled the same way. The returned list holds every target
		/// visited, so the caller can leave those out of its final pass.
		/// </summary>
		private IEnumerable<IRefactoringTargetUsage> IterateProcessHierarchy
		(
			IEnumerable<IRefactoringTargetUsage> parentTargets,
			RenameParameterUsageVisitor visitor, List<IRefactoringTargetUsage> otherTargets
		)
		{
			var completedTargets = new List<IRefactoringTargetUsage>();
			foreach (var target in parentTargets)
			{
				target.Usage.Accept(visitor);
				completedTargets.Add(target);
				var derivedTargets = otherTargets
					.Where(usage => IsDerivedUsageOfParent(usage, target.TargetModelDefinition as IProcessDefinition))
					.ToList();
				if (derivedTargets.Any())
				{
					completedTargets.AddRange(IterateProcessHierarchy(derivedTargets, visitor, otherTargets));
				}
			}

			return completedTargets;
		}
	}
}

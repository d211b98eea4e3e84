using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.View;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Refactoring task that can be used to rename an element pack.
	/// All element pack usages should be discovered and renamed. 
	/// </summary>
	public class RenameElementPackRefactoringTask : RefactoringTask
	{
		/// <summary>
		/// Kept private and only used to build the search criterion; the definition itself is
		/// renamed through its own usage, as described on PerformRefactoring.
		/// </summary>
		private readonly IViewElementPackDefinition elementPackDefinition;

		/// <summary>
		/// Gets the display name of the refactoring in a human readable format.
		/// </summary>
		/// <value>The display name.</value>
		public override string DisplayName
		{
			get
			{
				return "Rename element pack";
			}
		}

		/// <summary>
		/// Gets a more extended description of what is refactored exactly.
		/// </summary>
		/// <value>The description.</value>
		public override string Description
		{
			get
			{
				return string.Format("Rename element pack from {0} to {1}", OldElementPackName, NewElementPackName);
			}
		}

		/// <summary>
		/// Gets the new element pack name.
		/// </summary>
		/// <value>The new element pack name.</value>
		public string NewElementPackName { get; private set; }

		/// <summary>
		/// Gets the old element pack name.
		/// </summary>
		/// <value>The old element pack name.</value>
		public string OldElementPackName { get; private set; }

		/// <summary>
		/// Creates an instance of type <see cref="RenameElementPackRefactoringTask"/>.
		/// </summary>
		/// <param name="oldElementPackDefinition">Used to determine targets.</param>
		/// <param name="oldElementPackName">Used to determine targets.</param>
		/// <param name="newElementPackName">Target name after refactoring.</param>
		/// <exception cref="T:System.ArgumentNullException">oldElementPackDefinition is null
		/// or newElementPackName is null or empty</exception>
		public RenameElementPackRefactoringTask(
			[NotNull] IViewElementPackDefinition oldElementPackDefinition,
			[NotNull] string oldElementPackName,
			[NotNull] string newElementPackName)
		{
			// The old name is marked NotNull but is not guarded, so a null old name is accepted
			// and only affects the description text and the log message.
			Guard.NullArgument(oldElementPackDefinition, "oldElementPackDefinition");
			// Rejects a null or empty new name up front, so a rename can never produce an element
			// pack with no name.
			Guard.EmptyArgument(newElementPackName, "newElementPackName");

			elementPackDefinition = oldElementPackDefinition;
			OldElementPackName = oldElementPackName;
			NewElementPackName = newElementPackName;
		}

		/// <summary>
		/// Finds the refactoring targets for the refactoring task, that is, the usages as findable
		/// by the <see cref="UsageFinderService"/>.
		/// </summary>
		/// <param name="openModelDefinitions">The currently loaded model definitions.</param>
		/// <param name="operatingContext">The currently applicable operating context.</param>
		/// <param name="refactoringSession">The refactoring session.</param>
		/// <returns>A list of refactoring targets.</returns>
		public override IList<IRefactoringTargetUsage> FindTargets(
			IList<IModelDefinition> openModelDefinitions,
			IOperatingContext operatingContext,
			ModelDefinitionRefactoringSession refactoringSession)
		{
			try
			{
				// Unlike the other rename tasks, this search takes no operating context in its
				// criterion, so it matches the element pack definition alone.
				var foundUsages = UsageFinderService.Current.FindViewUsages(
					new ViewUsageSearchCriterion(elementPackDefinition),
					openModelDefinitions,
					operatingContext,
					refactoringSession);

				// The targets found here are the whole rename: the definition is itself among
				// these usages, so leaving it out of the search would leave the pack with its old
				// name.
				return CreateRefactoringTargets(foundUsages, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
			}
			catch (Exception exception)
			{
				// Logs with the old pack name rather than the definition, then rethrows with the
				// original stack.
				ExceptionLogger.LogException(exception, "finding targets for renaming element pack [{0}]", OldElementPackName);
				throw;
			}
		}

		/// <summary>
		/// Does nothing. Renaming the element pack itself is not necessary, since renaming the element pack usages is sufficient.
		/// <see cref="RenameElementPackRefactoringTask.FindTargets"/> finds the element pack usage for the given definition that should be renamed,
		/// and the definition itself is also an element pack usage. As a result, this will rename the definition as well.
		/// </summary>
		/// <param name="openModelDefinitions">The open model definitions.</param>
		/// <param name="operatingContext">The currently applicable operating context.</param>
		/// <param name="availableTargets">The available targets.</param>
		/// <param name="refactoringSession">The refactoring session.</param>
		protected override void PerformRefactoring(
			IList<IModelDefinition> openModelDefinitions,
			IOperatingContext operatingContext,
			List<IRefactoringTargetUsage> availableTargets,
			ModelDefinitionRefactoringSession refactoringSession)
		{
		}
	}
}

using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.Enumeration;

namespace MiriRa.Refactoring
{
	/// <summary>
	/// Refactoring task that can be used to rename an entity.
	/// All entity usages should be discovered and renamed. 
	/// </summary>
	public class RenameEntityRefactoringTask : RefactoringTask
	{
		/// <summary>
		/// Gets the display name of the refactoring in a human readable format.
		/// </summary>
		/// <value>The display name.</value>
		public override string DisplayName
		{
			get
			{
				return string.Format("Rename {0}", EntityTypeDescription);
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
				return string.Format("Rename {0} from {1} to {2}", EntityTypeDescription, OldEntityName, NewEntityName);
			}
		}

		/// <summary>
		/// Gets the old entity name.
		/// </summary>
		/// <value>The old entity name.</value>
		public string OldEntityName { get; private set; }

		/// <summary>
		/// Gets the new entity name.
		/// </summary>
		/// <value>The new entity name.</value>
		public string NewEntityName { get; private set; }
	
		/// <summary>
		/// Gets the entity definition that will be renamed.
		/// </summary>
		/// <value>The entity definition.</value>
		public IEntityDefinition EntityDefinition { get; private set; }

		/// <summary>
		/// Enumeration definitions are a kind of entity definition, so the same task and wording
		/// serve both; for example, renaming an enumeration shows "Rename enumeration from A to B".
		/// </summary>
		private string EntityTypeDescription
		{
			get
			{
				if (EntityDefinition is IEnumerationEntityDefinition)
				{
					return "enumeration";
				}
				return "entity";
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="RenameEntityRefactoringTask"/> class.
		/// </summary>
		/// <param name="entityDefinition">The entity definition.</param>
		/// <param name="oldEntityName">Old name of the entity.</param>
		/// <param name="newEntityName">New name of the entity.</param>
		public RenameEntityRefactoringTask(IEntityDefinition entityDefinition, string oldEntityName, string newEntityName)
		{
			// As in the data transfer task, nothing is checked here; a null definition would fail
			// later when the search criterion or the visitor is used.
			EntityDefinition = entityDefinition;
			OldEntityName = oldEntityName;
			NewEntityName = newEntityName;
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
				// Usages are matched by definition and operating context, not by OldEntityName, so
				// two entities sharing a name are not confused.
				var foundUsages = UsageFinderService.Current.FindEntityUsages(
					new EntityUsageSearchCriterion(EntityDefinition, operatingContext),
					openModelDefinitions,
					operatingContext,
					refactoringSession);

				return CreateRefactoringTargets(foundUsages, foundUsage => new DefaultRefactoringTargetUsage(foundUsage));
			}
			catch (Exception exception)
			{
				// The definition is logged as context and the exception is rethrown unchanged.
				ExceptionLogger.LogException(exception, "finding refactoring targets for removing the entity [{0}]", EntityDefinition);
				throw;
			}
		}

		/// <summary>
		/// Performs the actual refactoring. In this case, all usages will be renamed.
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
			// Rebuilds the same criterion as in FindTargets so the visitor only changes usages
			// that refer to this entity in this context.
			var searchCriterion = new EntityUsageSearchCriterion(EntityDefinition, operatingContext);
			var visitor =
				new RenameEntityUsageVisitor(NewEntityName, OldEntityName, searchCriterion, refactoringSession);

			// Targets that are not actionable are skipped and keep the old name.
			foreach (var refactoringTargetUsage in availableTargets.Where(usage => usage.IsActionable()))
				refactoringTargetUsage.Usage.Accept(visitor);
		}
	}
}

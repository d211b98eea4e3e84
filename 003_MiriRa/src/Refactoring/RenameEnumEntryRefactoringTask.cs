/*
 * Defines the refactoring step that renames one entry of an enumeration type. FindTargets asks the
 * usage finder for the entry's usages in the open model definitions and wraps each one as a
 * default target. PerformRefactoring then rewrites the actionable targets with a visitor that
 * carries the new name. It also registers each target's model definition with the session for
 * update.
 */
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
	public class RenameEnumEntryRefactoringTask : RefactoringTask
	{
		public override string DisplayName => "Rename enumeration entry";
		/// <summary>
		/// For example, entry "Red" renamed to "Crimson" on a type displayed as "Color" reads
		/// "Rename Red to Crimson on Color".
		/// </summary>
		public override string Description => string.Format("Rename {0} to {1} on {2}",
			EntryName, NewEntryName, SourceType.DisplayName);

		public ITypeDefinition SourceType { get; private set; }
		public string EntryName { get; private set; }
		public string NewEntryName { get; private set; }


		public RenameEnumEntryRefactoringTask
		(
			[NotNull] ITypeDefinition sourceType,
			[NotNull] string entryName,
			[NotNull] string newEntryName
		)
		{
			Guard.NullArgument(sourceType, nameof(sourceType));
			Guard.EmptyArgument(entryName, nameof(entryName));
			Guard.EmptyArgument(newEntryName, nameof(newEntryName));

			SourceType = sourceType;
			EntryName = entryName;
			NewEntryName = newEntryName;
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
				var foundAssociations = UsageFinderService.Current.FindEnumEntryUsages
					(new EnumUsageSearchCriterion(SourceType, EntryName, operatingContext), openModelDefinitions,
						operatingContext, refactoringSession);
				return CreateRefactoringTargets(foundAssociations, foundUsage =>
					new DefaultRefactoringTargetUsage(foundUsage));
			}
			catch (System.Exception ex)
			{
				ExceptionLogger.LogException(ex, "finding targets for renaming enumeration entry [{0}] on [{1}]",
					EntryName, SourceType);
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
			var visitor = new RenameEnumEntryUsageVisitor(NewEntryName);
			// Targets that are not reported as actionable are neither visited nor marked for
			// update. The visitor only receives the new name, so this loop is what tells the
			// session which model definitions changed.
			foreach (var target in availableTargets.Where(usage => usage.IsActionable()))
			{
				target.Usage.Accept(visitor);
				refactoringSession.AddUpdateModelTarget(target.TargetModelDefinition);
			}
		}
	}
}

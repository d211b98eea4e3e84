/*
 * Describes removal of one named entry from an enumeration. The constructor guards the source type
 * and entry name and stores the enumeration definition, which only Description reads. FindTargets
 * asks the usage finder for usages of the entry on the source type and wraps each one as a target.
 * A failure in the search is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Enumeration;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class RemoveEnumEntryRefactoringTask : RefactoringTask
    {
        public override string DisplayName => "Remove enumeration entry";

        public override string Description => $"Remove enumeration entry {EntryName} from Enumeration {EnumerationDefinition.Name}";

        public IEnumerationEntityDefinition EnumerationDefinition { get; private set; }

        public ITypeDefinition SourceType { get; private set; }

        public string EntryName { get; private set; }

        public RemoveEnumEntryRefactoringTask([NotNull] ITypeDefinition sourceType, [NotNull] string entryName, IEnumerationEntityDefinition enumerationDefinition)
        {
            Guard.NullArgument(sourceType, nameof(sourceType));
            Guard.EmptyArgument(entryName, nameof(entryName));
            // SourceType and EntryName, together with the operating context, form the usage search
            // criterion.
            SourceType = sourceType;
            EntryName = entryName;
            EnumerationDefinition = enumerationDefinition;
        }

        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                var foundUsages = UsageFinderService.Current.FindEnumEntryUsages(new EnumUsageSearchCriterion(SourceType, EntryName, operatingContext), openModelDefinitions, operatingContext, refactoringSession);
                // Every target gets a predicate that returns false whatever the usage, unlike
                // entity removal, which decides per usage.
                return CreateRefactoringTargets(foundUsages, foundUsage => new RefactoringTargetUsage(foundUsage, _ => false));
            }
            catch (Exception exception)
            {
                // The log names the entry and source type; throw rethrows the original exception
                // with its stack trace.
                ExceptionLogger.LogException(exception, "finding targets for deleting enumeration entry [{0}] on [{1}]", EntryName, SourceType);
                throw;
            }
        }

        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            
        }
    }
}

/*
 * Gathers every use of a named member on a source type, so each can become a target for changing
 * that member's type from one type definition to another. The constructor rejects null types and
 * an empty member name, and stores all four values. FindTargets combines the usage finder's member
 * usages with cross-bounded-context parent references. Every resulting RefactoringTargetUsage gets
 * a predicate that returns false for all usages. Search failures are logged with the member and
 * source type, then rethrown. GetDisplayName renders list types as "<item> list" for the
 * Description text.
 */
using System;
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
    public class ChangeMemberTypeRefactoringTask : RefactoringTask
    {
        #region Construction

        public ChangeMemberTypeRefactoringTask
        (
            [NotNull] ITypeDefinition sourceType,
            [NotNull] string memberName,
            [NotNull] ITypeDefinition memberType,
            [NotNull] ITypeDefinition newMemberType
        )
        {
            Guard.NullArgument(sourceType, nameof(sourceType));
            // The member name goes through Guard.EmptyArgument rather than NullArgument, because
            // the search criterion and the description both depend on a usable name.
            Guard.EmptyArgument(memberName, nameof(memberName));
            Guard.NullArgument(memberType, nameof(memberType));
            Guard.NullArgument(newMemberType, nameof(newMemberType));

            SourceType = sourceType;
            MemberName = memberName;
            MemberType = memberType;
            NewMemberType = newMemberType;
        }

        #endregion
        #region Public Methods

        public override string DisplayName
        {
            get { return "Change property type"; }
        }

        public override string Description
        {
            get
            {
                // With the member Address, an old type Text, a new list type of Customer and the
                // source Order, this yields "Change type of Address from Text to Customer list on
                // Order".
                return string.Format
                (
                    "Change type of {0} from {1} to {2} on {3}",
                    MemberName,
                    GetDisplayName(MemberType),
                    GetDisplayName(NewMemberType),
                    SourceType.DisplayName
                );
            }
        }

        public ITypeDefinition SourceType { get; private set; }

        public ITypeDefinition MemberType { get; private set; }

        public ITypeDefinition NewMemberType { get; private set; }

        public string MemberName { get; private set; }

        #endregion
        #region Public Methods

        public override IList<IRefactoringTargetUsage> FindTargets
        (
            IList<IModelDefinition> openModelDefinitions,
            IOperatingContext operatingContext,
            ModelDefinitionRefactoringSession refactoringSession
        )
        {
            try
            {
                // The member is searched on SourceType by name, within the open model definitions
                // and the current session.
                var usagesForNewMemberType =
                    UsageFinderService.Current.FindMemberUsages
                    (
                        new MemberUsageSearchCriterion
                        (
                            SourceType,
                            MemberName,
                            operatingContext
                        ),
                        openModelDefinitions,
                        operatingContext,
                        refactoringSession
                    );

                // find parent references (cross-bc-reference)
                var parentReferences = ParentReferenceUsageFinderHelper.FindParentReferenceUsages
                (
                    SourceType,
                    MemberName,
                    openModelDefinitions,
                    operatingContext,
                    refactoringSession
                );

                // Parent-reference usages from other bounded contexts are added to the same list
                // only when some were found, so both kinds are turned into targets together.
                if (parentReferences.IsNotEmpty())
                {
                    usagesForNewMemberType.AddRange(parentReferences);
                }

                // Unlike the relationship task, no usage is singled out: each target's predicate
                // returns false whatever usage it receives.
                return CreateRefactoringTargets
                        (
                            usagesForNewMemberType,
                            foundUsage =>
                                new RefactoringTargetUsage
                                (
                                    foundUsage,
                                    usage => false
                                )
                        );
            }
            catch (Exception ex)
            {
                // The logged message names the member and the source type before the original
                // exception is rethrown unchanged with a bare throw.
                ExceptionLogger.LogException
                (
                    ex,
                    "finding targets for changing type of member [{0}] on [{1}]",
                    MemberName,
                    SourceType
                );

                throw;
            }
        }

        #endregion
        #region Implementation of PerformRefactoring

        protected override void PerformRefactoring
        (
            IList<IModelDefinition> openModelDefinitions,
            IOperatingContext operatingContext,
            List<IRefactoringTargetUsage> availableTargets,
            ModelDefinitionRefactoringSession refactoringSession
        )
        {
        }

        #endregion
        #region Private methods

        /// <summary>
        /// A ListTypeDefinition is described by its item type, so a list of Customer reads
        /// "Customer list". Any other type definition is described by its own Name.
        /// </summary>
        private string GetDisplayName(ITypeDefinition o)
        {
            var list = o as ListTypeDefinition;
            if (list == null)
            {
                return o.Name;
            }
            else
            {
                return string.Format("{0} list", list.ListItemTypeDefinition.Name);
            }
        }

        #endregion
    }
}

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

    /// <summary>
    /// Represents the task of renaming a class property or enumeration value.
    /// </summary>
    public class RenameMemberRefactoringTask : RefactoringTask
    {


        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>The display name.</value>
        public override string DisplayName
        {
            get
            {
                // This display name is used both for property renames and for enumeration value
                // renames.
                return "Rename property";
            }
        }


        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public override string Description
        {
            get
            {
                // SourceType is cast to INamespaceProvider, so a source type that does not
                // implement it throws an InvalidCastException when the description is built.
                return string.Format("Rename {0} to {1} on {2}", MemberName, NewMemberName, ((INamespaceProvider)SourceType).DisplayName);
            }
        }


        /// <summary>
        /// Gets the type on which the member to modify resides.
        /// </summary>
        /// <value>The type on which the member to modify resides.</value>
        public ITypeDefinition SourceType
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the name of the member to modify.
        /// </summary>
        /// <value>The name of the member to modify.</value>
        public string MemberName
        {
            get;
            private set;
        }


        /// <summary>
        /// Gets the new name of the member.
        /// </summary>
        /// <value>The new name of the member.</value>
        public string NewMemberName
        {
            get;
            private set;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="RenameMemberRefactoringTask"/> class.
        /// </summary>
        /// <param name="sourceType">The source type.</param>
        /// <param name="memberName">The name of the property or enumeration value to rename.</param>
        /// <param name="newMemberName">The new name of the member.</param>
        public RenameMemberRefactoringTask([NotNull] ITypeDefinition sourceType, [NotNull] string memberName, [NotNull] string newMemberName)
        {
            Guard.NullArgument(sourceType, "sourceType");
            // Unlike the external process rename, the old member name must also be non-empty,
            // because the search criterion matches usages by this name.
            Guard.EmptyArgument(memberName, "memberName");
            Guard.EmptyArgument(newMemberName, "newMemberName");

            SourceType = sourceType;
            MemberName = memberName;
            NewMemberName = newMemberName;
        }


        /// <summary>
        /// Finds the targets.
        /// </summary>
        /// <param name="openModelDefinitions">The open model definitions.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="refactoringSession">The refactoring session.</param>
        /// <returns>
        /// The targets to update as a result of the refactoring.
        /// </returns>
        public override IList<IRefactoringTargetUsage> FindTargets(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, ModelDefinitionRefactoringSession refactoringSession)
        {
            try
            {
                var memberUsages = UsageFinderService.Current.FindMemberUsages(new MemberUsageSearchCriterion(SourceType, MemberName, operatingContext), openModelDefinitions, operatingContext, refactoringSession);
                return CreateRefactoringTargets(memberUsages, x => new DefaultRefactoringTargetUsage(x));
            }
            catch (Exception exception)
            {
                // The error is logged with the member and type for context and then rethrown, so
                // FindTargets never returns a partial list after a failure.
                ExceptionLogger.LogException(exception, "finding targets for renaming member [{0}] on [{1}]", MemberName, SourceType);
                throw;
            }
        }


        /// <summary>
        /// Performs the refactoring.
        /// </summary>
        /// <param name="openModelDefinitions">The open model definitions.</param>
        /// <param name="operatingContext">The operating context.</param>
        /// <param name="availableTargets">The available targets.</param>
        /// <param name="refactoringSession">The refactoring session.</param>
        protected override void PerformRefactoring(IList<IModelDefinition> openModelDefinitions, IOperatingContext operatingContext, List<IRefactoringTargetUsage> availableTargets, ModelDefinitionRefactoringSession refactoringSession)
        {
            // A new criterion is built from the same values used in FindTargets, so the visitor
            // tests usages against the same type, member and context that produced the targets.
            var memberUsageSearchCriterion = new MemberUsageSearchCriterion(SourceType, MemberName, operatingContext);
            var visitor = new RenameMemberUsageVisitor(NewMemberName, memberUsageSearchCriterion);

            // Only actionable targets are changed; the rest stay in the list untouched and are not
            // marked for update.
            foreach (var usage in availableTargets.Where(usage => usage.IsActionable()))
            {
                var target = usage;
                target.Usage.Accept(visitor);
                
                // Each changed model is registered with the session so it is updated and saved;
                // IsPassive is passed through so the session can treat passive usages differently.
                refactoringSession.AddUpdateModelTarget(target.TargetModelDefinition, usage.Usage.IsPassive);
            }
        }
    }
}

/*
 * Collects every use of one relationship property of an entity definition across the open model
 * definitions, so each can be offered as a refactoring target. The entity's own type definition
 * and the inner type of the property's type are looked up through TypeDefinitionService.Current on
 * first access and cached in fields. FindTargets merges direct member usages with
 * cross-bounded-context parent-reference usages into one list. It then wraps each usage in a
 * RefactoringTargetUsage whose predicate is true only for usages that did not come from the
 * parent-reference search. Errors during the search are logged with the property name and entity,
 * then rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Utility;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    public class ChangeMemberRelationshipStatusRefactoringTask : RefactoringTask
    {
        #region Construction

        /// <summary>
        /// Keeps both arguments for the lazy type lookups and for FindTargets; entityDefinition is
        /// checked with Guard.NullArgument before it is stored.
        /// </summary>
        public ChangeMemberRelationshipStatusRefactoringTask
        (
            [NotNull] IEntityDefinition entityDefinition,
            [NotNull] EntityDefinitionProperty relationshipProperty
        )
        {
            Guard.NullArgument(entityDefinition, nameof(entityDefinition));

            EntityDefinition = entityDefinition;
            RelationshipProperty = relationshipProperty;
        }

        #endregion
        #region Public Fields

        public override string DisplayName
        {
            get { return "Change relationship"; }
        }

        public override string Description
        {
            get
            {
                // Reading InnerTypeDefinition here runs its lookup on first access; for an inner
                // type named Address and an entity named Customer the text is "Change relationship
                // between Address and Customer".
                return string.Format
                (
                    "Change relationship between {0} and {1}",
                    InnerTypeDefinition.Name,
                    EntityDefinition.Name
                );
            }
        }

        public IEntityDefinition EntityDefinition { get; private set; }

        public EntityDefinitionProperty RelationshipProperty { get; private set; }

        private ITypeDefinition mInnerTypeDefinition;
        private ITypeDefinition InnerTypeDefinition
        {
            get
            {
                // The ?. stops at null when no type definition matches PropertyTypeId; because ??
                // only assigns a non-null result, a failed lookup is not cached and runs again on
                // the next access.
                return mInnerTypeDefinition ?? (mInnerTypeDefinition = TypeDefinitionService.Current.FindById(RelationshipProperty.PropertyTypeId)?.IfNotNull(x => x.InnerTypeDefinition));
            }
        }

        private ITypeDefinition mEntityTypeDefinition;
        private ITypeDefinition EntityTypeDefinition
        {
            get
            {
                // The entity's type definition is found by the entity definition's Id and cached
                // the same way, so a null result is looked up again next time.
                return mEntityTypeDefinition ??
                    (
                        mEntityTypeDefinition = TypeDefinitionService.Current.FindById(EntityDefinition.Id)
                    );
            }
        }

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
                // Finds direct references to the property by its name on the entity's type
                // definition, within the open model definitions and the current session.
                var usagesForRelationship =
                    UsageFinderService.Current.FindMemberUsages
                    (
                        new MemberUsageSearchCriterion
                        (
                            EntityTypeDefinition,
                            RelationshipProperty.Name,
                            operatingContext
                        ),
                        openModelDefinitions,
                        operatingContext,
                        refactoringSession
                    );

                // find parent references (cross-bc-reference)
                var parentReferences = ParentReferenceUsageFinderHelper.FindParentReferenceUsages
                (
                    EntityTypeDefinition,
                    RelationshipProperty.Name,
                    openModelDefinitions,
                    operatingContext,
                    refactoringSession
                );

                // Parent references are appended to the same list, so one set of targets covers
                // both kinds; the original objects are kept in parentReferences for the membership
                // test below.
                if (parentReferences.IsNotEmpty())
                {
                    usagesForRelationship.AddRange(parentReferences);
                }

                // Contains compares by Equals against the appended parent references. For example,
                // with 3 direct usages and 2 parent references, the list holds 5, the 3 direct
                // ones get a predicate returning true and the 2 parent ones get false.
                return CreateRefactoringTargets
                        (
                            usagesForRelationship,
                            foundUsage =>
                                new RefactoringTargetUsage
                                (
                                    foundUsage,
                                    usage => !parentReferences.Contains(usage)
                                )
                        );
            }
            catch (Exception ex)
            {
                // The log message names the relationship property and the entity definition, so a
                // failed search can be traced to the task that ran it.
                ExceptionLogger.LogException
                (
                    ex,
                    "finding targets for changing relationship for property [{0}] and [{1}]",
                    RelationshipProperty.Name,
                    EntityDefinition
                );

                // A bare throw rethrows the original exception with its stack trace intact, so
                // callers still see the failure after it is logged.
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
    }
}

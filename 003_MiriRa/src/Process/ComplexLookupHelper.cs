using System;
using System.Collections.Generic;
using System.Linq;
using Renravel.Common;
using MiriRa.Entity;
using MiriRa.TypeDefinition;
using MiriRa.Common;
using MiriRa.BoundedContext;
using Renravel.Common.Attribute;
using MiriRa.Expression;

namespace MiriRa.Process
{
    /// <summary>
    /// Stateless static helper that turns a lookup's boolean expressions into a tree of criteria:
    /// simple criteria at the leaves, with complex, list and descendant criteria as the nesting
    /// levels.
    /// </summary>
    public class ComplexLookupHelper
    {
        /// <summary>
        /// Returns whether the specified data lookup instruction is part of a Parent.Descendant data lookup
        /// </summary>
        /// <param name="dataLookupInstruction"></param>
        /// <returns></returns>
        public static Boolean IsComplexDataLookup(IDataLookupInstructionNode dataLookupInstruction)
        {
            // Every failure is logged with a short context message and then rethrown unchanged, so
            // callers still see the original exception.
            try
            {
                var isComplexLookup = false;
                foreach (var expression in dataLookupInstruction.CriteriaExpressions)
                {
                    var memberAccessExpression = expression.LeftHandSideExpression as IMemberAccessExpression;
                    // Only a member access whose owner has a non-builtin type makes the lookup
                    // complex; a comparison on a plain column does not.
                    if (memberAccessExpression != null && IsComplexLookupExpressionForEntityDefinition(memberAccessExpression.Member))
                    {
                        isComplexLookup = true;
                        break;
                    }
                }

                // Paging makes a lookup complex only when both the page number and the page size
                // are set; a page number on its own is ignored.
                if (!isComplexLookup && dataLookupInstruction.PageNumber != null && dataLookupInstruction.PageSize != null)
                {
                    isComplexLookup = true;
                }

                return isComplexLookup;
            }
            catch (Exception x)
            {
                ExceptionLogger.LogException(x, "determining whether a complex data lookup is being performed");
                throw;
            }
        }

        /// <summary>
        /// Prepares lookupCriteria
        /// </summary>
        /// <param name="booleanExpressions"></param>
        /// <param name="operatingContext"></param>
        /// <returns></returns>
        public static IList<ILookupCriterion> PrepareComplexLookupCriteria(IList<BooleanExpression> booleanExpressions,
            IOperatingContext operatingContext)
        {
            try
            {
                // Each expression adds criteria to this list or to criteria nested inside it.
                // Expressions that share a path are merged into the same existing criterion.
                var lookupCriteria = new List<ILookupCriterion>();
                foreach (var expression in booleanExpressions)
                {
                    // A non-member left-hand side is passed through as it is. For a member access,
                    // only its Member part is used, because the owner is the lookup's own record.
                    IExpression criteriaMember = expression.LeftHandSideExpression;
                    var memberAccessExpression = expression.LeftHandSideExpression as IMemberAccessExpression;
                    if (memberAccessExpression != null)
                    {
                        criteriaMember = memberAccessExpression.Member;
                    }

                    // A null outer criterion marks the top level, where neither the descendant
                    // branch nor the entity-to-entity branch can apply.
                    PrepareComplexCriterionForExpression(expression, criteriaMember, lookupCriteria, operatingContext,
                        null);
                }

                return lookupCriteria;
            }
            catch (Exception x)
            {
                ExceptionLogger.LogException(x, "preparing complex lookup criteria");
                throw;
            }
        }

        /// <summary>
        /// Returns all the types referenced by these lookup criteria
        /// </summary>
        /// <returns></returns>
        public static IEnumerable<INamespaceProvider> FindReferencedTypes(IList<ILookupCriterion> lookupCriteria)
        {
            try
            {
                // One visitor is shared across all the criteria, so the returned references are
                // the combined set for the whole list.
                var lookupReferenceVisitor = new LookupReferenceVisitor();
                foreach (var lookupCriterion in lookupCriteria)
                {
                    lookupCriterion.Accept(lookupReferenceVisitor);
                }

                // This returns the visitor's collection itself, not a copy. An empty criteria list
                // gives whatever the new visitor starts with.
                return lookupReferenceVisitor.References;
            }
            catch (Exception x)
            {
                ExceptionLogger.LogException(x, "preparing complex lookup criteria");
                throw;
            }
        }

        /// <summary>
        /// Create lookup criteria for lookup expression
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="criteriaMember"></param>
        /// <param name="operatingContext"></param>
        /// <param name="lookupCriteria"></param>
        /// <param name="outerCriterion"></param>
        private static void PrepareComplexCriterionForExpression(BooleanExpression expression, IExpression criteriaMember,
            List<ILookupCriterion> lookupCriteria, IOperatingContext operatingContext, LookupCriterion outerCriterion)
        {
            // if the criterion is one that contains a lookup to a descendant entity then we need to use a DescendantCriterion
            var descendantCriterion = CreateDescendantCriterionForExpression(outerCriterion, criteriaMember,
                operatingContext, lookupCriteria, expression);
            // A descendant criterion takes priority. The same member is then processed again
            // inside it, with the descendant as the new outer criterion.
            if (descendantCriterion != null)
            {
                PrepareComplexCriterionForExpression(expression, criteriaMember, descendantCriterion.InnerCriteriaCollection,
                    operatingContext, descendantCriterion);
            }
            else if (IsComplexLookupExpressionForEntityDefinition(criteriaMember))
            {
                // otherwise if the criteria member is a complex expression i.e. A.B then we need to build up sub-criteria
                var lookupCriterion =
                    (IMemberAccessExpression) criteriaMember; // if IsComplexLookupExpressionForEntityDefinition is true this cast will work
                // For a path such as A.B, the owner A becomes the nested criterion and the member
                // B is handled inside it.
                var column = lookupCriterion.Owner;

                var parentCriterion = CreateComplexCriterionForExpression(lookupCriteria, column, operatingContext,
                    expression, outerCriterion);

                // Under a list criterion, a member that goes back to the list item's lookup member
                // is skipped, and its child is processed instead.
                if (parentCriterion is ListCriterion)
                {
                    // if the current parent criterion is a ListCriterion and the member couldn't be handled by a descendant criterion then the next member could be a child or the 'rootnummember'
                    var remainderMember = GetChildListMemberOrReferenceKeyForListCriterion(lookupCriterion);
                    if (remainderMember != null)
                    {
                        PrepareComplexCriterionForExpression(expression, remainderMember,
                            parentCriterion.InnerCriteriaCollection, operatingContext, parentCriterion);
                    }
                    else
                    {
                        // Only the immediate member is used here. Any deeper path in it is not
                        // recursed into.
                        CreateSimpleCriterion(expression, lookupCriterion.Member, operatingContext,
                            parentCriterion.InnerCriteriaCollection, parentCriterion);
                    }
                }
                else
                {
                    // Recursion continues for each remaining level of a dotted path, so A.B.C ends
                    // up as two nested levels with a simple criterion at the leaf.
                    if (lookupCriterion.Member is IMemberAccessExpression)
                    {
                        // if the member for this criterion is complex then add criteria to the parent lookup for it too
                        PrepareComplexCriterionForExpression(expression, lookupCriterion.Member,
                            parentCriterion.InnerCriteriaCollection, operatingContext, parentCriterion);
                    }
                    else
                    {
                        // else just add a single criterion expected to return one row
                        CreateSimpleCriterion(expression, lookupCriterion.Member, operatingContext,
                            parentCriterion.InnerCriteriaCollection, parentCriterion);
                    }
                }
            }
            else if (EntityToEntityDefinitionRequiresComplexCriterion(outerCriterion, criteriaMember))
            {
                // This branch applies only below a plain complex criterion, where a member of
                // entity type gets its own nested level.
                var complexCriterion = CreateComplexCriterionForExpression(lookupCriteria, criteriaMember,
                    operatingContext, expression, outerCriterion);

                CreateSimpleCriterion(expression, criteriaMember, operatingContext,
                    complexCriterion.InnerCriteriaCollection, complexCriterion);
            }
            else
            {
                // This is the leaf case: the comparison is added directly at the current level.
                CreateSimpleCriterion(expression, criteriaMember, operatingContext, lookupCriteria, outerCriterion);
            }
        }

        /// <summary>
        /// Create a Descendant criterion for the supplied outer criterion and member
        /// </summary>
        /// <param name="outerCriterion"></param>
        /// <param name="criteriaMember"></param>
        /// <param name="operatingContext"></param>
        /// <param name="lookupCriteria"></param>
        /// <param name="expression"></param>
        /// <returns></returns>
        private static DescendantCriterion CreateDescendantCriterionForExpression(LookupCriterion outerCriterion, IExpression criteriaMember, IOperatingContext operatingContext, List<ILookupCriterion> lookupCriteria, BooleanExpression expression)
        {
            // If the rootlookup property or member access in the criteria member contains a reference 

            // to an entity that is in the chain of ancestors of the root lookup then a descendant criterion is required.

            // e.g. a lookup of type List<A> has a member B->C-->B, when we access C we need a DescendantCriterion for B

            // because B!=A (Which should be the definition of the ListCriterion).

            IEntityDefinition descendantEntity = null;
            // Only list and descendant outer criteria can produce a descendant criterion; for any
            // other outer criterion, including null, this returns null.
            var listCriterion = outerCriterion as ListCriterion;
            if (listCriterion != null)
            {
                descendantEntity = FindEntityDefinitionForCriterion(listCriterion.RootLookupEntity, criteriaMember,
                    listCriterion, operatingContext);
            }
            else
            {
                var descendantCriterion = outerCriterion as DescendantCriterion;
                if (descendantCriterion != null)
                {
                    descendantEntity = FindEntityDefinitionForCriterion(descendantCriterion.DescendantEntity,
                        criteriaMember, descendantCriterion, operatingContext);
                }
            }

            // A non-null entity means the member belongs to a type further down the ancestor chain
            // than the current root.
            if (descendantEntity != null)
            {
                return FindOrCreateDescendantCriterion(descendantEntity, lookupCriteria, criteriaMember,
                    operatingContext, expression, outerCriterion);
            }

            return null;
        }

        /// <summary>
        /// Returns the entity definition with which to create a descendant criterion or null
        /// </summary>
        /// <param name="rootLookupEntity">- descendant criteria are checked against the chain of ancestor entities at which point this entity is expected to be the chain leaf</param>
        /// <param name="criteriaMember"></param>
        /// <param name="criterion">- the context of the criteria member</param>
        /// <param name="operatingContext"></param>
        /// <returns></returns>
        private static IEntityDefinition FindEntityDefinitionForCriterion(IEntityDefinition rootLookupEntity,
            IExpression criteriaMember, ComplexCriterion criterion, IOperatingContext operatingContext)
        {
            // when we have an expression, e.g. Citizenship.Country.Region then we have to use the EntityDefinition of
            // Region otherwise just the one for Citizenship
            var targetForMemberEntity = criteriaMember;
            var memberAccessExpression = criteriaMember as IMemberAccessExpression;
            if (memberAccessExpression != null)
            {
                // For a member access, only the owner's name is matched against properties; the
                // trailing member is ignored.
                targetForMemberEntity = memberAccessExpression.Owner;
            }

            // If the lookup type is not an entity, the method returns null, so no descendant
            // criterion is created.
            if (criterion.LookupType.ModelDefinition is IEntityDefinition lookupEntityDefinition)
            {
                // Properties are matched by the expression's string form, so a dotted owner text
                // never matches a single property name.
                var targetCriterionName = Convert.ToString(targetForMemberEntity);
                var targetProperty = lookupEntityDefinition.Properties.FirstOrDefault(
                    property => property.Name == targetCriterionName);

                // if the expected criteria[member] property exists on this entity then don't look for an
                // inherited entity by that name
                if (targetProperty != null &&
                    rootLookupEntity.Properties.FirstOrDefault(property => Equals(property.Id, targetProperty.Id)) == null)
                {
                    // This is reached only when the lookup entity has the property but the root
                    // entity does not, meaning the property comes from a type below the root.
                    return FindReplacementEntityInAncestorGraphForTargetExpression(rootLookupEntity,
                        lookupEntityDefinition, operatingContext);
                }
            }

            return null;
        }

        /// <summary>
        /// Find an entity in the chain of ancestors to the root entity which matches the Entity or an Entity
        /// that replaces it, but not the root entity.
        /// </summary>
        /// <param name="ancestorRootEntity"></param>
        /// <param name="targetEntity"></param>
        /// <param name="operatingContext"></param>
        /// <returns></returns>
        private static IEntityDefinition FindReplacementEntityInAncestorGraphForTargetExpression(
            IEntityDefinition ancestorRootEntity, IEntityDefinition targetEntity,
            IOperatingContext operatingContext)
        {
            // build a list of the root entity and all it's ancestors
            var ancestorEntities = EntityDefinitionService.Current.FindAncestorGraph(targetEntity);
            // Each ancestor is mapped to its replacement, and duplicates are dropped, so two
            // ancestors that share a replacement appear only once.
            var candidateEntities = new List<IEntityDefinition>();
            foreach (var ancestorEntity in ancestorEntities)
            {
                var ancestor = ancestorEntity.FindReplacementEntity(operatingContext);
                if (!candidateEntities.Contains(ancestor))
                {
                    candidateEntities.Add(ancestor);
                }
            }

            // The chain is reversed so that the root appears before its descendants, which the
            // SkipWhile below depends on.
            candidateEntities.Reverse();

            // skip the entities preceding the root entity
            var orderedCandidateEntities =
                candidateEntities.SkipWhile(currentEntity => !Equals(currentEntity, ancestorRootEntity)).ToList();

            // remove root entity from the chain
            orderedCandidateEntities.Remove(ancestorRootEntity);

            // return the child of the root entity
            return orderedCandidateEntities.FirstOrDefault();
        }

        /// <summary>
        /// Returns the existing descendant criterion for the entity, or creates and adds one
        /// </summary>
        /// <param name="descendantEntity"></param>
        /// <param name="lookupCriteria"></param>
        /// <param name="expression"></param>
        /// <param name="operatingContext"></param>
        /// <param name="criteriaMember"></param>
        /// <param name="lookupCriterion"></param>
        /// <returns></returns>
        private static DescendantCriterion FindOrCreateDescendantCriterion(IEntityDefinition descendantEntity,
            List<ILookupCriterion> lookupCriteria, IExpression criteriaMember, IOperatingContext operatingContext, BooleanExpression expression, LookupCriterion lookupCriterion)
        {
            // Entities are compared with Equals, so at most one descendant criterion exists per
            // entity at this level.
            var descendantCriterion = lookupCriteria.OfType<DescendantCriterion>().FirstOrDefault(
                criterion => Equals(criterion.DescendantEntity, descendantEntity));

            if (descendantCriterion == null)
            {
                descendantCriterion = new DescendantCriterion(descendantEntity, criteriaMember, expression, operatingContext, lookupCriterion);

                lookupCriteria.Add(descendantCriterion);
            }

            return descendantCriterion;
        }

        /// <summary>
        /// A list criterion's member may contain a reference to the lookup entityDefinition and a second member
        /// which is either a child, or the rootMember, continue creating criteria for these
        /// </summary>
        /// <param name="lookupCriterion"></param>
        /// <returns></returns>
        private static IExpression GetChildListMemberOrReferenceKeyForListCriterion(
            IMemberAccessExpression lookupCriterion)
        {
            IExpression result = null;
            var parentExpression = lookupCriterion.Owner;
            // This applies only when the owner's type is a list; otherwise null is returned and
            // the caller adds a simple criterion.
            if (parentExpression != null && parentExpression.DataType != null &&
                parentExpression.DataType.IsList())
            {
                var criterionMember = lookupCriterion.Member as IMemberAccessExpression;
                if (criterionMember != null && ContainsReferenceToLookupParent(criterionMember,
                        parentExpression.DataType as ListTypeDefinition))
                {
                    // Returns the member that follows the back-reference, so the walk continues
                    // one level deeper.
                    result = criterionMember.Member;
                }
            }

            return result;
        }

        private static bool ContainsReferenceToLookupParent(IMemberAccessExpression criterionMember,
            ListTypeDefinition currentDataType)
        {
            // Both conditions must hold: the owner's type equals the list item type, and its text
            // equals the list's lookup member name.
            return currentDataType != null && criterionMember.Owner != null &&
                   Equals(criterionMember.Owner.DataType, currentDataType.ListItemTypeDefinition) &&
                   Convert.ToString(criterionMember.Owner) == currentDataType.LookupMemberName;
        }

        /// <summary>
        /// Just add a simple criterion
        /// </summary>
        /// <param name="expression"></param>
        /// <param name="criteriaMember"></param>
        /// <param name="operatingContext"></param>
        /// <param name="lookupCriteria"></param>
        /// <param name="outerCriterion"></param>
        private static void CreateSimpleCriterion(BooleanExpression expression, IExpression criteriaMember,
            IOperatingContext operatingContext, List<ILookupCriterion> lookupCriteria, LookupCriterion outerCriterion)
        {
            var criterion = new SimpleCriterion(criteriaMember, expression, operatingContext, outerCriterion);
            lookupCriteria.Add(criterion);
        }

        /// <summary>
        /// Create a ComplexCriterion for the supplied parameters
        /// </summary>
        /// <param name="lookupCriteria"></param>
        /// <param name="column"></param>
        /// <param name="operatingContext"></param>
        /// <param name="expression"></param>
        /// <param name="outerCriterion"></param>
        /// <returns></returns>
        private static ComplexCriterion CreateComplexCriterionForExpression(List<ILookupCriterion> lookupCriteria,
            IExpression column, IOperatingContext operatingContext, BooleanExpression expression,
            LookupCriterion outerCriterion)
        {
            // Existing criteria are matched by the column's string form, so repeated paths reuse
            // one criterion even when the expression instances differ.
            var criterion = lookupCriteria.OfType<ComplexCriterion>().FirstOrDefault(existingCriterion => Convert.ToString(existingCriterion.CriteriaMember) == Convert.ToString(column));
            if (criterion == null)
            {
                var dataTypeDefinition = column.DataType;
                // A list-typed column gets a ListCriterion; any other type gets a plain
                // ComplexCriterion. The type is fixed when the criterion is first created.
                if (dataTypeDefinition.IsList())
                {
                    criterion = new ListCriterion(column, expression, operatingContext, outerCriterion);
                }
                else
                {
                    criterion = new ComplexCriterion(column, expression, operatingContext, outerCriterion);
                }

                lookupCriteria.Add(criterion);
            }

            return criterion;
        }

        /// <summary>
        /// Returns whether the supplied expression is a member expression which does not reference a builtin type
        /// meaning that a ComplexCriterion is required.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private static Boolean IsComplexLookupExpressionForEntityDefinition(IExpression expression)
        {
            var otherExpression = expression as IMemberAccessExpression;
            // This assumes Owner and its DataType are never null for a member access; the code
            // does not check for null.
            if (otherExpression != null && !otherExpression.Owner.DataType.InnerTypeDefinition.IsBuiltIn())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Given that we don't have a DescendantCriterion can we rely on a non-builtin entity definition
        /// to require us to use a ComplexCriterion for its members
        /// </summary>
        /// <param name="outerCriterion"></param>
        /// <param name="criteriaMember"></param>
        /// <returns></returns>
        private static bool EntityToEntityDefinitionRequiresComplexCriterion(LookupCriterion outerCriterion,
            IExpression criteriaMember)
        {
            // List and descendant levels use their own handling, so no extra complex level is
            // added beneath them.
            if (outerCriterion is ListCriterion || outerCriterion is DescendantCriterion)
            {
                return false;
            }

            var memberCriterion = criteriaMember as IMemberAccessComponent;
            // A member of non-builtin type requires a complex criterion only when there is an
            // outer criterion, never at the top level.
            if (outerCriterion != null && memberCriterion != null &&
                !memberCriterion.DataType.InnerTypeDefinition.IsBuiltIn())
            {
                return true;
            }

            return false;
        }
    }
}

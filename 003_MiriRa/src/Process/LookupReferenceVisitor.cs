/*
 * Walks a tree of lookup criteria and collects every namespace provider the criteria refer to.
 * Complex, list and descendant criteria add their entity types and then recurse into their inner
 * criteria. Simple criteria add whatever the reference tracker finds in their right-hand side. One
 * instance accumulates across all visits, so References grows with each criterion accepted.
 */
using System;
using System.Collections.Generic;
using Renravel.Common;
using MiriRa.Common;
using MiriRa.Translation;

namespace MiriRa.Process
{
    public class LookupReferenceVisitor : ILookupCriterionVisitor
    {
        /// <summary>
        /// A set, so an entity reached from several criteria is listed once.
        /// </summary>
        private readonly HashSet<INamespaceProvider> references;
        /// <summary>
        /// A single tracker is shared by every simple criterion this visitor sees.
        /// </summary>
        private readonly ReferenceTracker referenceTracker;

        public IEnumerable<INamespaceProvider> References
        {
            get { return references; }
        }

        public LookupReferenceVisitor()
        {
            this.references = new HashSet<INamespaceProvider>();
            this.referenceTracker = new ReferenceTracker();
        }

        public void Visit(SimpleCriterion simpleCriterion)
        {
            try
            {
                var rhs = simpleCriterion.CriteriaExpression.RightHandSideExpression;
                // A criterion with no right-hand side contributes no references.
                if (rhs != null)
                {
                    this.referenceTracker.FindReferences(rhs);
                    // Copies the tracker's current contents into the set after each search.
                    this.references.AddRange(this.referenceTracker);
                }
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting [{0}]", simpleCriterion);
                throw;
            }
        }

        public void Visit(ComplexCriterion complexCriterion)
        {
            try
            {
                // Only plain complex criteria add LookupType; list and descendant criteria have
                // their own overloads and do not call this one.
                this.references.Add(complexCriterion.LookupType);
                this.ProcessInnerCriteria(complexCriterion);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting [{0}]", complexCriterion);
                throw;
            }
        }

        public void Visit(ListCriterion listCriterion)
        {
            try
            {
                // Both the root entity and the root lookup entity are recorded before the inner
                // criteria are walked.
                this.references.Add(listCriterion.RootEntity);
                this.references.Add(listCriterion.RootLookupEntity);
                this.ProcessInnerCriteria(listCriterion);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting [{0}]", listCriterion);
                throw;
            }
        }

        public void Visit(DescendantCriterion descendantCriterion)
        {
            try
            {
                // Only the descendant entity is recorded here; the inner criteria supply the rest.
                this.references.Add(descendantCriterion.DescendantEntity);

                this.ProcessInnerCriteria(descendantCriterion);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "visiting [{0}]", descendantCriterion);
                throw;
            }
        }

        /// <summary>
        /// Recursion happens through Accept, so each inner criterion reaches the Visit overload for
        /// its own type, to any depth of nesting.
        /// </summary>
        void ProcessInnerCriteria(ComplexCriterion complexCriterion)
        {
            foreach (var innerCriterion in complexCriterion.InnerCriteriaCollection)
            {
                innerCriterion.Accept(this);
            }
        }
    }
}

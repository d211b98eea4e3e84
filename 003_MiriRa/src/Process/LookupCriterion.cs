/*
 * Base for one criterion in a lookup, pairing a member expression with its boolean condition.
 * Criteria can nest through OuterCriterion, and subclasses route themselves to a criterion visitor
 * through Accept.
 */
namespace MiriRa.Process
{
    using System;
    using MiriRa.BoundedContext;
    using MiriRa.Expression;

    public abstract class LookupCriterion : ILookupCriterion
    {
        /// <summary>
        /// Cache behind CriteriaRootExpression; it stays null while the member is not a member
        /// access.
        /// </summary>
        private IExpression criteriaRootExpression;

        public IOperatingContext OperatingContext { get; private set; }

        public LookupCriterion OuterCriterion { get; private set; }

        public IExpression CriteriaMember { get; private set; }

        public BooleanExpression CriteriaExpression { get; private set; }

        public string MemberName
        {
            // Convert.ToString returns an empty string for a null member, so ToString never fails
            // on a missing member.
            get { return Convert.ToString(CriteriaMember); }
        }

        public IExpression CriteriaRootExpression
        {
            get
            {
                // When the member is not a member access, the cache stays null and this check runs
                // again on every get, always returning null.
                if (criteriaRootExpression == null)
                {
                    var memberAccess = this.CriteriaMember as IMemberAccessComponent;
                    if (memberAccess != null)
                    {
                        criteriaRootExpression = memberAccess.RootExpression;
                    }
                }

                return criteriaRootExpression;
            }
        }

        /// <summary>
        /// Values are stored as given with no null checks, and the setters are private, so they
        /// cannot change after construction.
        /// </summary>
        protected LookupCriterion(IExpression criteriaMember, BooleanExpression criteriaExpression, IOperatingContext operatingContext, LookupCriterion outerCriterion )
        {
            this.OuterCriterion = outerCriterion;
            this.OperatingContext = operatingContext;
            this.CriteriaMember = criteriaMember;
            this.CriteriaExpression = criteriaExpression;
        }

        public override string ToString()
        {
            return string.Format("MemberName: {0}", MemberName);
        }

        public abstract void Accept(ILookupCriterionVisitor lookupCriterionVisitor);
    }
}

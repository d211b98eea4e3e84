/*
 * The leaf criterion type, with no inner criteria. Accept sends it to the visitor's overload for
 * simple criteria, logging and rethrowing any exception raised there.
 */
using MiriRa.BoundedContext;
using MiriRa.Expression;
using System;
using Renravel.Common;

namespace MiriRa.Process
{
    public class SimpleCriterion : LookupCriterion
    {
        /// <summary>
        /// All state is passed straight to the base constructor.
        /// </summary>
        public SimpleCriterion(IExpression criteriaMember, BooleanExpression criteriaExpression,IOperatingContext operatingContext, LookupCriterion outerCriterion)
            : base(criteriaMember, criteriaExpression, operatingContext, outerCriterion)
        {
        }

        public override void Accept(ILookupCriterionVisitor visitor)
        {
            try
            {
                visitor.Visit(this);
            }
            catch (Exception e)
            {
                ExceptionLogger.LogException(e, "processing [{0}]", this);
                throw;
            }
        }
    }
}

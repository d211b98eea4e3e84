/*
 * Scans one expression for member accesses that name the searched service parameter, and records
 * each hit as an ExpressionServiceParameterUsage tied to the expression and location given at
 * construction. The process definition finder builds one of these visitors per expression and lets
 * the base class walk the expression. It then reads FoundUsages. Each match decision is handed to
 * the shared ServiceParameterUsageSearchCriterion.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    public class ServiceParameterUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        [NotNull] private readonly IExpression containingExpression_;
        /// <summary>
        /// The set keeps insertion order and drops repeats. ExpressionServiceParameterUsage
        /// equality compares only the identifier expression, so the same identifier reached twice
        /// is stored once.
        /// </summary>
        [NotNull] private readonly OrderedHashSet<ExpressionServiceParameterUsage> foundUsages_ = new OrderedHashSet<ExpressionServiceParameterUsage>();
        [NotNull] private readonly IUsageLocation usageLocation_;
        [NotNull] private readonly ServiceParameterUsageSearchCriterion usageSearchCriterion_;

        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            get { return foundUsages_.Cast<IFoundUsage>().ToReadOnlyCollection(); }
        }

        public ServiceParameterUsageExpressionVisitor(
            [NotNull] IExpression containingExpression,
            [NotNull] ServiceParameterUsageSearchCriterion usageSearchCriterion,
            [NotNull] IUsageLocation usageLocation)
        {
            Guard.NullArgument(containingExpression, "containingExpression");
            Guard.NullArgument(usageSearchCriterion, "usageSearchCriterion");
            Guard.NullArgument(usageLocation, "usageLocation");

            containingExpression_ = containingExpression;
            usageSearchCriterion_ = usageSearchCriterion;
            usageLocation_ = usageLocation;
        }

        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                Guard.NullArgument(expression, "expression");

                var owner = expression.Owner;
                // The parameter identifier is either the member itself, as in owner.param, or the
                // owner of the member when the member is a further access, as in
                // owner.param.field.
                var memberAccessExpr = expression.Member as IMemberAccessExpression;
                var paramRef = expression.Member as IIdentifierExpression;
                if ((paramRef == null) && (memberAccessExpr != null))
                {
                    paramRef = memberAccessExpr.Owner as IIdentifierExpression;
                }

                // The criterion needs both data types. An access without resolved types is not
                // checked, but it is still traversed below.
                if ((paramRef != null) && (paramRef.DataType != null) && (owner.DataType != null))
                {
                    UsageType usageType;
                    if (usageSearchCriterion_.IsMatch(owner.DataType, paramRef.StringValue, paramRef.DataType, usageLocation_.LocationType, out usageType))
                    {
                        foundUsages_.Add(new ExpressionServiceParameterUsage(containingExpression_, paramRef, usageLocation_, usageType));
                    }
                }

                // Runs after the match check, so member accesses nested inside this one are
                // visited as well.
                base.Visit(expression);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
                throw;
            }
        }
    }
}

/*
 * Collects references to one enum entry found while walking an expression. For each enumeration
 * expression it visits, it asks the shared search criterion whether the expression's data type and
 * value match, passing along the kind of location the expression sits in. Each match is wrapped
 * with the containing expression and location and stored in an ordered set. FoundUsages exposes
 * that set as a read-only collection of IFoundUsage.
 */
namespace MiriRa.Refactoring
{
    using Renravel.Common;
    using Common;
    using Renravel.Common.Collection;
    using Renravel.Common.Utility;
    using Expression;
    using System;
    using System.Linq;
    using System.Collections.ObjectModel;
    using System.Runtime.CompilerServices;

    public class EnumUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        private readonly IExpression containingExpression;
        /// <summary>
        /// Ordered set, so a usage found twice is kept once, in first-found order.
        /// ExpressionEnumUsage equality compares only the enumeration expression.
        /// </summary>
        private readonly OrderedHashSet<ExpressionEnumUsage> foundExpressionUsages;
        private readonly IUsageLocation usageLocation;
        private readonly EnumUsageSearchCriterion usageSearchCriterion;

        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return (from u in foundExpressionUsages select (IFoundUsage)u).ToReadOnlyCollection(); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EnumUsageExpressionVisitor(IExpression containingExpression, EnumUsageSearchCriterion usageSearchCriterion, IUsageLocation usageLocation)
        {
            this.foundExpressionUsages = new OrderedHashSet<ExpressionEnumUsage>();

            Guard.NullArgument(containingExpression, nameof(containingExpression));
            Guard.NullArgument(usageSearchCriterion, nameof(usageSearchCriterion));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.containingExpression = containingExpression;
            this.usageSearchCriterion = usageSearchCriterion;
            this.usageLocation = usageLocation;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(IEnumerationExpression expression)
        {
            try
            {
                UsageType usageType;
                // usageType is only meaningful when IsMatch returns true; on a miss the criterion
                // leaves it as None.
                if (this.usageSearchCriterion.IsMatch(expression.DataType, expression.EnumerationValue, this.usageLocation.LocationType, out usageType))
                {
                    this.foundExpressionUsages.Add(new ExpressionEnumUsage(this.containingExpression, expression, this.usageLocation, usageType));
                }
            }
            catch (Exception exception)
            {
                // Logs the offending expression for context, then rethrows the original exception
                // unchanged.
                ExceptionLogger.LogException(exception, "visiting expression [{0}]", expression);

                throw;
            }
        }
    }
}

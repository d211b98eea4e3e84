/*
 * Finds where a given query service is referenced inside one expression tree. As the tree is
 * walked, each member-access and identifier expression has its data type tested against the search
 * criterion. Each match is stored as an ExpressionQueryServiceUsage that points at the root
 * expression and usage location given to the constructor, not at the sub-expression that matched.
 * Callers run the visit first and then read FoundUsages.
 */
namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;

    using Renravel.Common;
    using Renravel.Common.Collection;
    using Renravel.Common.Extension;
    using Renravel.Common.Utility;
    using MiriRa.Expression;

    /// <summary>
    /// Defines the <see cref="QueryServiceUsageExpressionVisitor" />
    /// </summary>
    public class QueryServiceUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        /// <summary>
        /// Filled only by VisitExpression and kept in insertion order. One instance serves the
        /// whole life of this visitor, so results from repeated visits pile up.
        /// </summary>
        private readonly OrderedHashSet<ExpressionQueryServiceUsage> foundQueryServiceUsages;
        /// <summary>
        /// Every recorded usage points at this root, so several matches in one tree all name the
        /// same expression.
        /// </summary>
        private readonly IExpression rootExpression;
        private readonly IUsageLocation usageLocation;
        private readonly QueryServiceUsageSearchCriterion usageSearchCriterion;

        /// <summary>
        /// Gets the FoundUsages
        /// </summary>
        public ReadOnlyCollection<IFoundUsage> FoundUsages => foundQueryServiceUsages.Cast<IFoundUsage>()
                                                                                     .ToReadOnlyCollection();

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceUsageExpressionVisitor"/> class.
        /// </summary>
        /// <param name="usageSearchCriterion">The usage search criterion<see cref="QueryServiceUsageSearchCriterion"/></param>
        /// <param name="rootExpression">The root expression<see cref="IExpression"/></param>
        /// <param name="usageLocation">The usage location<see cref="IUsageLocation"/></param>
        public QueryServiceUsageExpressionVisitor(QueryServiceUsageSearchCriterion usageSearchCriterion, IExpression rootExpression, IUsageLocation usageLocation)
        {
            // A fresh set per visitor keeps results from separate searches apart.
            foundQueryServiceUsages = new OrderedHashSet<ExpressionQueryServiceUsage>();
            this.rootExpression = rootExpression;
            this.usageLocation = usageLocation;
            this.usageSearchCriterion = usageSearchCriterion;
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="expression">The expression<see cref="IMemberAccessExpression"/></param>
        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // The member access is checked first, and only then is it passed to the base
                // visitor to continue the walk.
                VisitExpression(expression);

                base.Visit(expression);
            }
            catch (Exception ex)
            {
                // The failing expression is logged, and the bare throw rethrows the original
                // exception with its stack trace.
                ExceptionLogger.LogException(ex
                                             , "visiting the expression [{0}]"
                                             , expression);

                throw;
            }
        }

        /// <summary>
        /// The Visit
        /// </summary>
        /// <param name="expression">The expression<see cref="IIdentifierExpression"/></param>
        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                // Identifier expressions are only checked here and are not passed on to the base
                // visitor.
                VisitExpression(expression);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex
                                             , "visiting the expression [{0}]"
                                             , expression);

                throw;
            }
        }

        /// <summary>
        /// The VisitExpression
        /// </summary>
        /// <param name="expression">The expression<see cref="IExpression"/></param>
        private void VisitExpression(IExpression expression)
        {
            // A null expression, or one with no data type, is skipped, so IsMatch's null guard on
            // its data type is never hit. For example, an expression whose inner type has the same
            // Id as the sought query service yields UsageType.Reference and that service's
            // definition.
            if (expression?.DataType != null && usageSearchCriterion.IsMatch(expression.DataType
                                                                             , out UsageType usageType
                                                                             , out var matchingQueryServiceDefinition))
            {
                // The stored usage records the root expression, not the matched expression.
                foundQueryServiceUsages.Add(new ExpressionQueryServiceUsage(rootExpression
                                                                            , matchingQueryServiceDefinition
                                                                            , usageLocation
                                                                            , usageType));
            }
        }
    }
}

/*
 * Finds member accesses inside one containing expression that name the parameter sought by an
 * ExternalProcessParameterUsageSearchCriterion. For each member access visited, the identifier on
 * the member side is paired with the owner's data type and passed to the criterion's type-based
 * IsMatch, which resolves that type to an external process definition. Each match is recorded
 * together with the containing expression and this visitor's usage location, and then the base
 * visitor is called. The recorded usages are read through FoundUsages once the visit is over.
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
    public class ExternalProcessParameterUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        #region Fields

        /// <summary>
        /// The whole containing expression, not the member access that matched, is stored in each
        /// recorded usage.
        /// </summary>
        private readonly IExpression m_ContainingExpression;
        private readonly OrderedHashSet<ExpressionExternalProcessParameterUsage> m_FoundUsages;
        /// <summary>
        /// The location's type is passed to IsMatch, which reports a match only for
        /// UsageLocationType.ProcessNode, so a visitor built with any other location records
        /// nothing.
        /// </summary>
        private readonly IUsageLocation m_UsageLocation;
        private readonly ExternalProcessParameterUsageSearchCriterion m_UsageSearchCriterion;

        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets all the usages.
        /// </summary>
        public ReadOnlyCollection<IFoundUsage> FoundUsages => this.m_FoundUsages.Cast<IFoundUsage>().ToReadOnlyCollection();

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ExternalProcessParameterUsageExpressionVisitor"/> class.
        /// </summary>
        /// <param name="containingExpression">The containing expression.</param>
        /// <param name="usageSearchCriterion">The usage search criterion.</param>
        /// <param name="usageLocation">The usage location.</param>
        public ExternalProcessParameterUsageExpressionVisitor(
            [NotNull] IExpression containingExpression,
            [NotNull] ExternalProcessParameterUsageSearchCriterion usageSearchCriterion,
            [NotNull] IUsageLocation usageLocation)
        {
            this.m_FoundUsages = new OrderedHashSet<ExpressionExternalProcessParameterUsage>();

            Guard.NullArgument(containingExpression, nameof(containingExpression));
            Guard.NullArgument(usageSearchCriterion, nameof(usageSearchCriterion));
            Guard.NullArgument(usageLocation, nameof(usageLocation));

            this.m_ContainingExpression = containingExpression;
            this.m_UsageSearchCriterion = usageSearchCriterion;
            this.m_UsageLocation = usageLocation;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                Guard.NullArgument(expression, nameof(expression));

                IMemberAccessComponent memberOwner = expression.Owner;
                IMemberAccessExpression memberNestedExpression = expression.Member as IMemberAccessExpression;
                IIdentifierExpression memberIdentifier = expression.Member as IIdentifierExpression;

                // When the member is a nested member access, the identifier tested is the owner of
                // that nested access, so in a chain the name right after the owner is checked
                // against the owner's data type.
                if (memberIdentifier == null && memberNestedExpression != null)
                {
                    memberIdentifier = memberNestedExpression.Owner as IIdentifierExpression;
                }

                // Null data types are skipped before IsMatch is called, because its guards check
                // both type arguments. A match also needs the owner's type to resolve to the
                // sought external process and the identifier's text to equal the parameter name
                // exactly.
                if (memberIdentifier != null
                    && memberIdentifier.DataType != null
                    && memberOwner.DataType != null
                    && this.m_UsageSearchCriterion.IsMatch(memberOwner.DataType, memberIdentifier.StringValue, memberIdentifier.DataType, this.m_UsageLocation.LocationType, out UsageType usageType))
                {
                    // The usage type that IsMatch set is stored with the identifier that matched.
                    this.m_FoundUsages.Add(new ExpressionExternalProcessParameterUsage(this.m_ContainingExpression, memberIdentifier, this.m_UsageLocation, usageType));
                }

                // The base implementation is called even after a match, so a match does not end
                // the visit of this expression.
                base.Visit(expression);
            }
            catch (Exception e)
            {
                // The failure is logged with the expression and rethrown by a bare throw, which
                // keeps the original stack trace.
                ExceptionLogger.LogException(e, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        #endregion Methods
    }
}

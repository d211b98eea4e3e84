namespace MiriRa.Refactoring
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Renravel.Common;
    using Renravel.Common.Collection;
    using Renravel.Common.Utility;
    using MiriRa.DataTransfer;
    using MiriRa.Expression;
    using MiriRa.WebService;

    /// <summary>
    /// Implements an expression visitor that looks for <see cref="IServiceReferenceDefinition">service reference definition</see> usages in an expression.
    /// </summary>
    public class ServiceReferenceUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        private readonly IExpression m_RootExpression;
        /// <summary>
        /// A set, so repeated matches that are equal collapse into one; because equality is by
        /// expression, every hit under the same root is kept once.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage<IServiceReferenceUsageVisitor>> m_FoundServiceReferenceUsages;
        private readonly ServiceReferenceUsageSearchCriterion m_ServiceReferenceUsageSearchCriterion;
        private readonly IUsageLocation m_UsageLocation;

        /// <summary>
        /// Gets the found usages.
        /// </summary>
        /// <value>
        /// The found usages.
        /// </value>
        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            // A new copy on each read, in the order the matches were first added.
            get { return m_FoundServiceReferenceUsages.Cast<IFoundUsage>().ToReadOnlyCollection(); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceReferenceUsageExpressionVisitor" /> class.
        /// </summary>
        /// <param name="serviceReferenceUsageSearchCriterion">The service reference usage search criterion.</param>
        /// <param name="rootExpression">The root expression currently being visited.</param>
        /// <param name="usageLocation">The usage location containing the expression being visited.</param>
        public ServiceReferenceUsageExpressionVisitor(ServiceReferenceUsageSearchCriterion serviceReferenceUsageSearchCriterion, IExpression rootExpression, IUsageLocation usageLocation)
        {
            // Each visitor covers one root expression and location, so its results start empty.
            m_FoundServiceReferenceUsages = new OrderedHashSet<IFoundUsage<IServiceReferenceUsageVisitor>>();
            m_UsageLocation = usageLocation;
            m_RootExpression = rootExpression;
            m_ServiceReferenceUsageSearchCriterion = serviceReferenceUsageSearchCriterion;
        }

        /// <summary>
        /// Visits the specified <see cref="IMemberAccessExpression" />.
        /// </summary>
        /// <param name="expression">The member access expression.</param>
        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // A matching node is recorded before its children are visited.
                AddServiceReferenceIfMatch(expression);

                base.Visit(expression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified <see cref="IIdentifierExpression" />.
        /// </summary>
        /// <param name="expression">The identifier expression.</param>
        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                AddServiceReferenceIfMatch(expression);

                base.Visit(expression);
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Adds the service reference if an <see cref="IServiceReferenceDefinition">service reference definition</see> match is found.
        /// </summary>
        /// <param name="foundExpression">The found expression.</param>
        private void AddServiceReferenceIfMatch(IExpression foundExpression)
        {
            UsageType usageType;
            IDataTransferDefinition foundDataTransferDefinition;
            // A match is by data type only; expressions with no type are skipped.
            if (foundExpression != null
                && foundExpression.DataType != null
                && m_ServiceReferenceUsageSearchCriterion.IsDataTransferMatch(foundExpression.DataType, out usageType, out foundDataTransferDefinition))
            {
                // The root expression is recorded rather than the matching sub-expression, so all
                // hits in one root count as one usage.
                m_FoundServiceReferenceUsages.Add(new ExpressionServiceReferenceUsage(m_ServiceReferenceUsageSearchCriterion.ServiceReferenceToFind, m_RootExpression, m_UsageLocation, usageType));
            }
        }
    }
}

/*
 * Walks one expression tree and records a usage each time a member access or identifier has a data
 * type that the service-address criterion matches. Every usage is built from the root expression
 * and location given to the constructor, not from the sub-expression that matched. Because
 * ExpressionServiceAddressUsage compares only by expression, all usages from one root are equal to
 * each other. FoundUsages exposes them as read-only IFoundUsage values.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Expression;
using MiriRa.WebService;

namespace MiriRa.Refactoring
{
    public class ServiceAddressUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        private readonly OrderedHashSet<IFoundUsage<IServiceAddressUsageVisitor>> foundUsages;
        private readonly IExpression rootExpression;
        private readonly ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion;
        private readonly IUsageLocation usageLocation;

        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            // Builds a new read-only copy on each read, so later visits are not reflected in a
            // collection that was already returned.
            get { return foundUsages.Cast<IFoundUsage>().ToReadOnlyCollection(); }
        }

        public ServiceAddressUsageExpressionVisitor(IExpression rootExpression, ServiceAddressUsageSearchCriterion serviceAddressUsageSearchCriterion,
            IUsageLocation usageLocation)
        {
            foundUsages = new OrderedHashSet<IFoundUsage<IServiceAddressUsageVisitor>>();
            this.rootExpression = rootExpression;
            this.serviceAddressUsageSearchCriterion = serviceAddressUsageSearchCriterion;
            this.usageLocation = usageLocation;
        }

        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // Tests this node for a match before handing it to ExpressionVisitorBase as usual.
                Expression_Visit(expression);
                base.Visit(expression);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                Expression_Visit(expression);
                base.Visit(expression);
            }
            catch (Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        private void Expression_Visit(IExpression expression)
        {
            UsageType usageType;
            IServiceAddress serviceAddress;
            // Expressions without a data type are skipped, and the address the criterion returns
            // through its out parameter is not kept.
            if (expression != null && expression.DataType != null
                && serviceAddressUsageSearchCriterion.IsMatch(expression.DataType, out usageType, out serviceAddress))
            {
                foundUsages.Add(new ExpressionServiceAddressUsage(rootExpression, usageLocation, usageType));
            }
        }
    }
}

/*
 * Walks an expression tree, checking member access, identifier and system enumeration nodes for a
 * data type that resolves to the external process being searched for. Each hit is recorded against
 * the root expression given at construction, not the sub-expression that matched, and carries the
 * usage location supplied by the caller. Usages compare equal by expression, and every one built
 * here uses the same root. Repeated hits inside one root are therefore duplicates under that
 * equality. Results are read after the visit through FoundUsages or ExternalProcessUsages, which
 * expose the same set with different element types.
 */
using System;
using System.Linq;
using Renravel.Common;
using MiriRa.Common;
using Renravel.Common.Collection;
using System.Collections.ObjectModel;
using MiriRa.Expression;
using MiriRa.ExternalService;

namespace MiriRa.Refactoring
{
    public class ExternalProcessUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        /// <summary>
        /// Every entry is built from rootExpression, so under the usages' expression-based
        /// equality, later hits duplicate the first one.
        /// </summary>
        private readonly OrderedHashSet<ExpressionExternalProcessUsage> expressionTypeUsages;

        private readonly IExpression rootExpression;

        private readonly IUsageLocation usageLocation;

        private readonly ExternalProcessUsageSearchCriterion usageSearchCriterion;

        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            get
            {
                return expressionTypeUsages.Cast<IFoundUsage>().ToReadOnlyCollection();
            }
        }

        public ReadOnlyCollection<ExpressionExternalProcessUsage> ExternalProcessUsages => expressionTypeUsages.ToReadOnlyCollection();

        public ExternalProcessUsageExpressionVisitor(IExpression rootExpression, ExternalProcessUsageSearchCriterion usageSearchCriterion, IUsageLocation usageLocation)
        {
            expressionTypeUsages = new OrderedHashSet<ExpressionExternalProcessUsage>();
            this.rootExpression = rootExpression;
            this.usageSearchCriterion = usageSearchCriterion;
            this.usageLocation = usageLocation;
        }

        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                HandleVisitExpression(expression);
                // The node is checked first, then base.Visit continues the default traversal for
                // member access expressions.
                base.Visit(expression);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                // Identifiers are checked but base is not called, so the default identifier
                // handling is skipped.
                HandleVisitExpression(expression);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        public override void Visit(ISystemEnumerationExpression expression)
        {
            try
            {
                HandleVisitExpression(expression);
                base.Visit(expression);
            }
            catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        private void HandleVisitExpression(IExpression expression)
        {
            // Expressions without a resolved data type cannot refer to an external process and are
            // skipped.
            if (expression != null && expression.DataType != null)
            {
                UsageType usageType;
                IExternalProcessDefinition externalProcessDefinition;
                // The criterion resolves the data type to a model definition and compares it with
                // the process being searched for.
                if (usageSearchCriterion.IsMatch(expression.DataType, UsageLocationType.ProcessNode, out usageType, out externalProcessDefinition))
                {
                    // The usage names the root rather than the matching node. For example, if a
                    // root a.b matches through its identifier a, the usage records a.b.
                    expressionTypeUsages.Add(new ExpressionExternalProcessUsage(rootExpression, usageLocation, usageType));
                }
            }
        }
    }
}

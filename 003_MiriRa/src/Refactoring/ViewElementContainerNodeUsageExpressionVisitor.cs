using System;
using System.Collections.ObjectModel;
using System.Linq;

using Renravel.Common;
using Renravel.Common.Collection;
using MiriRa.Expression;
using MiriRa.Process;
using MiriRa.TypeDefinition;
using MiriRa.View;

using ExceptionLogger = Renravel.Common.ExceptionLogger;
using Guard = Renravel.Common.Utility.Guard;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Represents an implementation of the <see cref="IUsageExpressionVisitor"/> for view search criteria.
    /// </summary>
    public class ViewElementContainerNodeUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        #region Variables

        /// <summary>
        /// OrderedHashSet drops usages that compare equal (same root and same identifier) and keeps
        /// the order in which they were first found, which the result list shows.
        /// </summary>
        private readonly OrderedHashSet<ExpressionViewElementContainerNodeUsage> viewElementContainerNodeUsages;

        private readonly IProcessDefinition processDefinition;
        private readonly IExpression rootExpression;
        private readonly IUsageLocation usageLocation;
        private readonly ViewElementContainerNodeUsageSearchCriterion usageSearchCriterion;
        #endregion Variables

        #region Properties

        /// <summary>
        /// Gets the list of found usages.
        /// </summary>
        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            // A new read-only snapshot is built on each call. Usages added later do not appear in
            // a collection that was already returned.
            get { return viewElementContainerNodeUsages.Cast<IFoundUsage>().ToReadOnlyCollection(); }
        }

        /// <summary>
        /// Gets the <see cref="ExpressionViewElementContainerNodeUsage"/>s that derived from the visitor.
        /// </summary>
        public ReadOnlyCollection<ExpressionViewElementContainerNodeUsage> NodeUsages
        {
            get { return viewElementContainerNodeUsages.ToReadOnlyCollection(); }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterized Constructor.
        /// </summary>
        /// <param name="rootExpression">The root <see cref="IExpression"/> the visitor is visiting.</param>
        /// <param name="usageSearchCriterion">The <see cref="ViewElementContainerNodeUsageSearchCriterion"/> to use when testing if the expression contains a usage or not.</param>
        /// <param name="processDefinition">The <see cref="IProcessDefinition"/> containing the expression.</param>
        /// <param name="usageLocation">The <see cref="IUsageLocation"/> of where the root expression resides.</param>
        public ViewElementContainerNodeUsageExpressionVisitor(IExpression rootExpression, ViewElementContainerNodeUsageSearchCriterion usageSearchCriterion, IProcessDefinition processDefinition, IUsageLocation usageLocation)
        {
            // One set is kept per visitor instance. Because a visitor is created for one root
            // expression, usages are collected for that root only.
            viewElementContainerNodeUsages = new OrderedHashSet<ExpressionViewElementContainerNodeUsage>();

            this.rootExpression = rootExpression;
            this.usageSearchCriterion = usageSearchCriterion;
            this.processDefinition = processDefinition;
            this.usageLocation = usageLocation;
        }
        #endregion Constructors

        #region Methods
        #region IExpressionVisitor Implementation

        /// <summary>
        /// Visits the specified <see cref="IIdentifierExpression"/>.
        /// </summary>
        /// <param name="expression">The identifier expression.</param>
        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                // Validate input
                Guard.NullArgument(expression, nameof(expression));

                // Identifiers with an empty value or no data type are skipped before matching. The
                // criterion therefore never receives a null type, and unresolved identifiers are
                // not reported.
                if (expression.StringValue.IsNotEmpty() && expression.DataType != null)
                {
                    // The value is overwritten by the out parameter. It only meets the C# rule
                    // that a local must be assigned before use.
                    var usageType = UsageType.None;
                    if (usageSearchCriterion.IsMatch(expression.StringValue, expression.DataType, out usageType))
                    {
                        // Every match is recorded against the root expression, not the
                        // sub-expression. Two matches of the same identifier object within one
                        // root collapse into one entry.
                        viewElementContainerNodeUsages.Add(new ExpressionViewElementContainerNodeUsage(rootExpression, expression, usageLocation, usageType));
                    }
                }
            }
            catch (Exception ex)
            {
                // The failing expression is logged for context and the exception is rethrown.
                ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
                throw;
            }
        }
        #endregion IExpressionVisitor Implementation
        #endregion Methods
    }
}

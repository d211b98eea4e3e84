using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Collection;
using MiriRa.DataTransfer;
using MiriRa.Expression;

namespace MiriRa.Refactoring
{
    /// <summary>
    ///   A visitor that explores an expression hierarchy to find usage of a data transfer.
    /// </summary>
    public class DataTransferUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        /// <summary>
        ///   The found usages.
        /// </summary>
        private readonly OrderedHashSet<IFoundUsage<IDataTransferUsageVisitor>> m_FoundUsages;

        /// <summary>
        ///   The data transfer usage search criterion.
        /// </summary>
        private readonly DataTransferUsageSearchCriterion m_DataTransferUsageSearchCriterion;

        /// <summary>
        ///   The root expression we are searching.
        /// </summary>
        private readonly IExpression m_RootExpression;

        /// <summary>
        ///   The usage location.
        /// </summary>
        private readonly IUsageLocation m_UsageLocation;

        /// <summary> Initializes a new instance of the <see cref="DataTransferUsageExpressionVisitor"/> class. </summary>
        /// <param name="dataTransferUsageSearchCriterion">
        ///   The <see cref="DataTransferUsageSearchCriterion"/> by which we
        ///   determine if a usage passes.
        /// </param>
        /// <param name="rootExpression">  The root expression where we are searching. </param>
        /// <param name="usageLocation">   The usage location. </param>
        public DataTransferUsageExpressionVisitor(DataTransferUsageSearchCriterion dataTransferUsageSearchCriterion,
                                                  IExpression                     rootExpression,
                                                  IUsageLocation                  usageLocation)
        {
            // An ordered hash set keeps the order in which usages are found while dropping a usage
            // that is found twice, for example by both a member access and its identifier.
            m_FoundUsages                    = new OrderedHashSet<IFoundUsage<IDataTransferUsageVisitor>>();
            m_UsageLocation                  = usageLocation;
            m_RootExpression                 = rootExpression;
            m_DataTransferUsageSearchCriterion = dataTransferUsageSearchCriterion;
        }

        /// <summary>
        ///   Gets the found <see cref="IDataTransferDefinition"/> usages.
        /// </summary>
        /// <value> The found usages. </value>
        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            // A fresh read-only copy is built on each read, so later visits do not change a
            // collection a caller already holds.
            get { return m_FoundUsages.Cast<IFoundUsage>().ToReadOnlyCollection(); }
        }

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // The node is checked before the base visit descends into its children, so the
                // usage of an outer expression is recorded ahead of the usages of its parts.
                VisitExpression(expression);
                base.Visit(expression);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits the specified expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                VisitExpression(expression);
                base.Visit(expression);
            }
            catch(Exception ex)
            {
                ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visits the expression.
        /// </summary>
        /// <param name="expression">The expression.</param>
        private void VisitExpression(IExpression expression)
        {
            // Expressions without a resolved data type are skipped, since the criterion can only
            // match against a type.
            if(expression != null &&
               expression.DataType != null &&
               m_DataTransferUsageSearchCriterion.IsMatch(expression.DataType, out UsageType usageType, out IDataTransferDefinition foundDataTransferDefinition))
            {
                // Each usage records the root expression and the location given to the
                // constructor, not the sub-expression that matched.
                m_FoundUsages.Add(new ExpressionDataTransferUsage(foundDataTransferDefinition, m_RootExpression, m_UsageLocation, usageType));
            }
        }
    }
}

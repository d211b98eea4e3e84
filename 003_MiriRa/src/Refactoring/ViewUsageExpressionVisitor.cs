using System.Collections.ObjectModel;
using Renravel.Common;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.Common;
using MiriRa.Expression;
using MiriRa.View;
using System.Linq;
using System.Runtime.CompilerServices;
using System;
using Renravel.Common.Attribute;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
    /// <summary>
    /// Defines an implementation of <see cref="ExpressionVisitorBase" /> and <see cref="IUsageExpressionVisitor" /> that is
    /// used to find all the uses of a view element in an expression.
    /// </summary>
    public class ViewUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
    {
        #region Fields

        private readonly IExpression m_rootExpression;
        private readonly IUsageLocation m_usageLocation;
        private readonly ViewUsageSearchCriterion m_usageSearchCriterion;
        private readonly OrderedHashSet<ExpressionViewUsage> m_viewUsages;
        #endregion

        #region Public Properties

        /// <summary>
        /// A read only collection of found usages.
        /// </summary>
        public ReadOnlyCollection<IFoundUsage> FoundUsages
        {
            // Each read builds a fresh read-only snapshot, so later visits do not change a
            // collection already returned.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_viewUsages.Cast<IFoundUsage>().ToReadOnlyCollection(); }
        }

        /// <summary>
        /// A read only collection of view usages that have been found.
        /// </summary>
        public ReadOnlyCollection<ExpressionViewUsage> ViewUsages
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_viewUsages.ToReadOnlyCollection(); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ViewUsageExpressionVisitor" /> class.
        /// </summary>
        /// <param name="rootExpression">The expression that represents the root of the tree.</param>
        /// <param name="usageSearchCriterion">The usage search criterion.</param>
        /// <param name="usageLocation">The usage location.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ViewUsageExpressionVisitor(IExpression rootExpression, ViewUsageSearchCriterion usageSearchCriterion, IUsageLocation usageLocation)
        {
            // The ordered set keeps hits in discovery order and drops equal duplicates from
            // repeated matches in one expression.
            m_viewUsages = new OrderedHashSet<ExpressionViewUsage>();
            m_rootExpression = rootExpression;
            m_usageSearchCriterion = usageSearchCriterion;
            m_usageLocation = usageLocation;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Visitor pattern method that is used to visit the <see cref="IMemberAccessExpression" /> instance.
        /// </summary>
        /// <param name="expression">The expression to visit.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(IMemberAccessExpression expression)
        {
            try
            {
                // The node is checked before base.Visit descends, so an outer access is recorded
                // before the members inside it.
                Visitor(expression);

                base.Visit(expression);
            } catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visitor pattern method that is used to visit the <see cref="IIdentifierExpression" /> instance.
        /// </summary>
        /// <param name="expression">The expression to visit.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(IIdentifierExpression expression)
        {
            try
            {
                // Identifiers are leaves, so there is no base call to descend into children.
                Visitor(expression);
            } catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        /// <summary>
        /// Visitor pattern method that is used to visit the <see cref="ISystemEnumerationExpression" /> instance.
        /// </summary>
        /// <param name="expression">The expression to visit.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Visit(ISystemEnumerationExpression expression)
        {
            try
            {
                Visitor(expression);

                base.Visit(expression);
            } catch (System.Exception exception)
            {
                ExceptionLogger.LogException(exception, "visiting the expression [{0}]", expression);
                throw;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Visitor(IExpression expression)
        {
            // Expressions with no resolved data type cannot reference a view and are skipped.
            if ((expression != null) && (expression.DataType != null))
            {
                UsageType usageType;
                IViewElementContainerDefinition foundViewElementContainerDefinition;

                // The container found here is not used; every hit records the root expression and
                // its location, not the sub-expression that matched.
                if (m_usageSearchCriterion.IsMatch(expression.DataType, UsageLocationType.ProcessNode, out usageType, out foundViewElementContainerDefinition))
                {
                    m_viewUsages.Add(new ExpressionViewUsage(m_rootExpression, m_usageLocation, usageType));
                }
            }
        }
        #endregion
    }
}

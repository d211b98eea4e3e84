namespace MiriRa.Refactoring 
{
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;

	using Renravel.Common;
	using Renravel.Common.Attribute;
	using Renravel.Common.Collection;
	using MiriRa.Expression;
	using MiriRa.WebService;

	/// <summary>
	/// A visitor used to find usages of service processes inside an expression object.
	/// </summary>
	public class ServiceProcessUsageExpressionVisitor : ExpressionVisitorBase, IUsageExpressionVisitor
	{
		private readonly IExpression rootExpression;
		private readonly IUsageLocation usageLocation;
		private readonly ServiceProcessUsageSearchCriterion serviceProcessUsageSearchCriterion;
		/// <summary>
		/// An ordered set keeps discovery order and, through the usage's Equals, holds at most one
		/// entry per root expression.
		/// </summary>
		private readonly OrderedHashSet<ExpressionServiceProcessUsage> foundUsages;

		/// <summary>
		/// Gets the service process usages.
		/// </summary>
		/// <value>
		/// The service process usages.
		/// </value>
		public ReadOnlyCollection<IFoundUsage> FoundUsages
		{
			get
			{
				// A new read-only copy is built on each read, so later finds do not show up in a
				// copy already returned.
				return this.foundUsages.Cast<IFoundUsage>().ToReadOnlyCollection();
			}
		}
		
		/// <summary>
		/// Gets the service process usages.
		/// </summary>
		/// <value>
		/// The service process usages.
		/// </value>
		public ReadOnlyCollection<ExpressionServiceProcessUsage> ServiceProcessUsages
		{
			get
			{
				return this.foundUsages.ToReadOnlyCollection();
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ServiceProcessUsageExpressionVisitor" /> class.
		/// </summary>
		/// <param name="rootExpression">The root expression being visited.</param>
		/// <param name="usageSearchCriterion">The usage machting criterion.</param>
		/// <param name="usageLocation">The usage location.</param>
		public ServiceProcessUsageExpressionVisitor(IExpression rootExpression, ServiceProcessUsageSearchCriterion usageSearchCriterion, IUsageLocation usageLocation)
		{
			this.foundUsages = new OrderedHashSet<ExpressionServiceProcessUsage>();
			this.rootExpression = rootExpression;
			this.serviceProcessUsageSearchCriterion = usageSearchCriterion;
			this.usageLocation = usageLocation;
		}

		/// <summary>
		/// Visits the specified expression object.
		/// </summary>
		/// <param name="expression">A class derived from the <see cref="IMemberAccessExpression">IMemberAccessExpression</see>.</param>
		public override void Visit(IMemberAccessExpression expression)
		{
			try
			{
				// The expression itself is checked before base.Visit walks into its parts, so the
				// outer expression is checked ahead of its inner ones.
				this.VisitExpression(expression);
				base.Visit(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression object.
		/// </summary>
		/// <param name="expression">An <see cref="IIdentifierExpression">IIdentifierExpression</see> object to visit.</param>
		public override void Visit(IIdentifierExpression expression)
		{
			try
			{
				// Identifiers are not passed on to base.Visit, so nothing beneath them is visited.
				this.VisitExpression(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
				throw;
			}
		}

		/// <summary>
		/// Visits the specified expression object.
		/// </summary>
		/// <param name="expression">An object that implements the <see cref="ISystemEnumerationExpression">ISystemEnumerationExpression</see> interface.</param>
		public override void Visit(ISystemEnumerationExpression expression)
		{
			try
			{
				this.VisitExpression(expression);
				base.Visit(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
				throw;
			}
		}

		private void VisitExpression(IExpression expression)
		{
			// Expressions without a resolved data type are skipped and can never match.
			if (expression != null && expression.DataType != null)
			{
				UsageType usageType;
				IServiceProcessDefinition serviceProcessDefinition;
				// Matching is always done as a process node location, whatever kind of location
				// this visitor was given.
				bool isMatch = this.serviceProcessUsageSearchCriterion.IsMatch(
					expression.DataType,
					UsageLocationType.ProcessNode, 
					out usageType,
					out serviceProcessDefinition);

				if (isMatch)
				{
					// The usage records the root expression, not the sub-expression that matched,
					// so several matches inside one root collapse to a single entry.
					this.foundUsages.Add(new ExpressionServiceProcessUsage(this.rootExpression, this.usageLocation, usageType));
				}
			}
		}
	}
}

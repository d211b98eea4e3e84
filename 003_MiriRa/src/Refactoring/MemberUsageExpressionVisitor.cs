/*
 * Walks an expression tree and records each identifier that refers to the member described by a
 * search criterion, tagging each hit with the root expression, the usage location and a usage
 * type. Member-access nodes are matched through the owner's data type and the criterion's IsMatch,
 * and the walk then continues through the base visitor. Bare identifiers match by name only when
 * an owner type was supplied and it equals the criterion's owner type.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Renravel.Common;
using Renravel.Common.Collection;
using Renravel.Common.Utility;
using MiriRa.TypeDefinition;

namespace MiriRa.Refactoring
{
	public class MemberUsageExpressionVisitor :
		ExpressionVisitorBase,
		IUsageExpressionVisitor
	{
		/// <summary>
		/// Ordered set, so hits stay in discovery order and equal usages are stored once.
		/// </summary>
		private readonly OrderedHashSet<ExpressionMemberUsage> _foundMemberUsages;
		private readonly ITypeDefinition _ownerType;
		private readonly Expression.IExpression _rootExpression;
		private readonly IUsageLocation _usageLocation;
		private readonly MemberUsageSearchCriterion _usageSearchCriterion;

		public ReadOnlyCollection<IFoundUsage> FoundUsages
		{
			get { return _foundMemberUsages.Cast<IFoundUsage>().ToReadOnlyCollection(); }
		}

		public ReadOnlyCollection<ExpressionMemberUsage> MemberUsages
		{
			get { return _foundMemberUsages.ToReadOnlyCollection(); }
		}

		public MemberUsageExpressionVisitor(
			Expression.IExpression rootExpression,
			MemberUsageSearchCriterion usageSearchCriterion,
			IUsageLocation usageLocation,
			ITypeDefinition ownerType)
		{
			_foundMemberUsages = new OrderedHashSet<ExpressionMemberUsage>();
			_rootExpression = rootExpression;
			_usageSearchCriterion = usageSearchCriterion;
			_usageLocation = usageLocation;
			_ownerType = ownerType;
		}

		/// <summary>
		/// With no owner type, the identifier overload never records anything.
		/// </summary>
		public MemberUsageExpressionVisitor(
			Expression.IExpression rootExpression,
			MemberUsageSearchCriterion usageSearchCriterion,
			IUsageLocation usageLocation) : this(rootExpression, usageSearchCriterion, usageLocation, null)
		{
		}

		public override void Visit(Expression.IMemberAccessExpression expression)
		{
			try
			{
				Guard.NullArgument(expression, "expression");

				var owner = expression.Owner;
				// The member is either an identifier or a nested access; for a nested access such
				// as b.c, its owner b is the identifier tested.
				var expr = expression.Member as Expression.IMemberAccessExpression;
				var ident = expression.Member as Expression.IIdentifierExpression;
				if (ident == null && expr != null)
					ident = expr.Owner as Expression.IIdentifierExpression;

				UsageType usageType;
				// Matching needs the owner's data type, so accesses without one are skipped; the
				// criterion supplies the usage type.
				if (ident != null && owner.DataType != null &&
					_usageSearchCriterion.IsMatch(owner.DataType, ident.StringValue, _usageLocation.LocationType,
						out usageType))
				{
					_foundMemberUsages.Add(new ExpressionMemberUsage(_rootExpression, ident, _usageLocation, usageType));
				}

				// Continues into child nodes so nested member accesses are checked too.
				base.Visit(expression);
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
				// Rethrows after logging so the caller still sees the failure.
				throw;
			}
		}

		public override void Visit(Expression.IIdentifierExpression expression)
		{
			try
			{
				// Only identifiers whose IsChild is false are checked, and every hit found here is
				// recorded as a plain reference.
				if (_ownerType != null && !expression.IsChild && expression.StringValue == _usageSearchCriterion.MemberName && _ownerType.Equals(_usageSearchCriterion.OwnerType))
				{
					_foundMemberUsages.Add(new ExpressionMemberUsage(_rootExpression, expression, _usageLocation, UsageType.Reference));
				}
			}
			catch (Exception ex)
			{
				ExceptionLogger.LogException(ex, "visiting the expression [{0}]", expression);
				throw;
			}
		}
	}
}

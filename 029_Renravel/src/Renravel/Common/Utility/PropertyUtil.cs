/*
 * Reflection helpers that pull property metadata out of lambdas such as x => x.Name.
 * GetPropertyInfo checks the lambda and the GetNameFor overloads read its name. GetPropertyPath
 * builds a dotted path from a member chain, and the Type-based methods look properties up
 * directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility
{
	public static class PropertyUtil
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String GetNameFor<TType>(TType source, Expression<Func<TType, object>> propertyExpression)
		{
			return GetNameFor(propertyExpression);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String GetNameFor<TType>(Expression<Func<TType, object>> propertyExpression)
		{
			return GetPropertyInfo(propertyExpression).Name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PropertyInfo GetPropertyInfo<TType>(Expression<Func<TType, object>> propertyExpression)
		{
			Guard.NullArgument(propertyExpression, nameof(propertyExpression));

			// A value-type property is wrapped in a Convert node because the lambda returns
			// object, so a unary body is unwrapped to reach the member.
			MemberExpression expression = propertyExpression.Body as MemberExpression;

			if (expression == null)
			{
				var unaryExpression = propertyExpression.Body as UnaryExpression;

				if (unaryExpression != null)
				{
					expression = unaryExpression.Operand as MemberExpression;
				}
			}

			Guard.State(expression, x => x == null, "Expression is not a member expression");

			PropertyInfo propertyInfo = expression.Member as PropertyInfo;

			Guard.State(propertyInfo, x => x == null, "The provided member is not a property.");
			Guard.State(propertyInfo.GetGetMethod(true), x => x.IsStatic, "The specified property is static.");

			return propertyInfo;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PropertyInfo GetPropertyInfo(Type ownerType, String propertyName)
		{
			// Returns null when no public instance property has that name.
			return ownerType.GetProperty(propertyName, BindingFlags.GetProperty | BindingFlags.Public | BindingFlags.Instance);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static String GetPropertyPath<TType>(Expression<Func<TType, object>> propertyExpression)
		{
			var stackerino = new Stack<String>();
			ExpressionType nodeType = propertyExpression.Body.NodeType;
			MemberExpression memberExpression = nodeType == ExpressionType.Convert || nodeType == ExpressionType.ConvertChecked
				? (propertyExpression.Body as UnaryExpression)?.Operand as MemberExpression
				: propertyExpression.Body as MemberExpression;

			// Names are pushed from the innermost member outward and the stack reverses them, so x
			// => x.Order.Customer.Name yields 'Order.Customer.Name'. The walk stops at the
			// parameter or at any non-member node, and a body that is not a member yields an empty
			// string.
			while (memberExpression != null)
			{
				stackerino.Push(memberExpression.Member.Name);
				memberExpression = memberExpression.Expression as MemberExpression;
			}

			return String.Join(".", stackerino.ToArray());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static IEnumerable<String> GetPropertyNames(Type ownerType)
		{
			var names = new List<String>();

			// GetProperties with no flags lists public properties, both instance and static ones.
			foreach (PropertyInfo property in ownerType.GetProperties())
			{
				names.Add(property.Name);
			}

			return names;
		}
	}
}

/*
 * Extension methods for small yes/no questions about objects, types, enums and property-change
 * events, plus property names, attributes and values fetched through PropertyUtil and
 * ReflectionUtil, and an XML rendering of any object graph. Dump starts a recursive walk in
 * BuildElement at depth 0 with an empty set of visited objects. That single set is shared by the
 * whole walk, so an object met a second time anywhere, not only on the current path, is printed as
 * a cyclic reference. GetFriendlyTypeName supplies the element names. The class has no fields, so
 * no state survives between calls.
 */
using Renravel.Common.Utility;

using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Xml.Linq;

using Renravel.Common.Attribute;

namespace System
{
	/// <summary>
	/// Contains extensions for object-like classes that don't easily have a more specific type to be extended, ie Type, String, Object, etc
	/// </summary>
	public static class ObjectExtensions
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		[ContractAnnotation("source:null => false; propertyNames:null=>false")]
		[NotifyPropertyChangedInvocator("propertyNames")]
		public static bool WasRaisedForProperty(this PropertyChangedEventArgs source, params string[] propertyNames)
		{
			// Null event args, or a null or empty name list, give false instead of throwing.
			// Otherwise the check is an exact, case-sensitive match of PropertyName against the
			// list.
			if (source == null || propertyNames.IsNullOrEmpty()) return false;
			return propertyNames.Contains(source.PropertyName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool HasAnyFlag(this Enum source, params Enum[] flags)
		{
			// Returns at the first flag set in source according to Enum.HasFlag, and an empty list
			// gives false. HasFlag treats a zero-valued flag as always set, so passing a None
			// member makes the result true. A flag of a different enum type makes HasFlag throw.
			foreach (var f in flags) if (source.HasFlag(f)) return true;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool HasAnyMatch(this Enum source, params Enum[] matches)
		{
			// Unlike HasAnyFlag, this tests whole-value equality. Enum.Equals also requires the
			// same enum type, so a member of another enum with the same number does not match.
			foreach (var m in matches) if (source.Equals(m)) return true;
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TResult IfNotNull<TSource, TResult>(this TSource source, Func<TSource, TResult> action, TResult defaultValue = default(TResult))
			where TSource : class
		{
			// The action runs only for a non-null source. Otherwise defaultValue is returned,
			// which is default(TResult) when the caller omits it: null for references, 0 for
			// numbers.
			return source == null ? defaultValue : action(source);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void NullSafeInvoke<TSource>(this TSource source, Action<TSource> action)
			where TSource : class
		{
			if (source != null) action(source);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ImplementsOrDerivesFrom(this Type sourceType, Type destinationType)
		{
			if (sourceType == null || destinationType == null) return false;
			// IsAssignableFrom accepts base classes, implemented interfaces and the type itself,
			// so typeof(string) against typeof(string) is true.
			return destinationType.IsAssignableFrom(sourceType);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ImplementsOrDerivesFrom<TDestination>(this Type sourceType)
		{
			return ImplementsOrDerivesFrom(sourceType, typeof(TDestination));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsInstanceOf<TType>(this object source)
		{
			// The is test is false for a null source, so IsNotInstanceOf is true for null.
			return source is TType;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsInstanceOf(this object source, Type type)
		{
			if (source == null || type == null) return false;
			return type.IsInstanceOfType(source);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsNotInstanceOf<TType>(this object source)
		{
			return !IsInstanceOf<TType>(source);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool IsNotInstanceOf(this object source, Type type)
		{
			return !IsInstanceOf(source, type);
		}

		#region Property Extensions

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetPropertyName<TSource>(this TSource sourceObject, Expression<Func<TSource, object>> propertyExpression)
		{
			// The name is derived from the expression alone; the instance is never read.
			return PropertyUtil.GetNameFor(propertyExpression);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool PropertyHasAttribute<TSource, TAttribute>(this TSource sourceObject, Expression<Func<TSource, object>> propertyExpression)
			where TAttribute : class
		{
			return GetPropertyAttribute<TSource, TAttribute>(sourceObject, propertyExpression) != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TAttribute GetPropertyAttribute<TSource, TAttribute>(this TSource sourceObject, Expression<Func<TSource, object>> propertyExpression)
			where TAttribute : class
		{
			var propertyInfo = PropertyUtil.GetPropertyInfo(propertyExpression);
			// Passing false means attributes inherited from a base declaration are not searched.
			// The first attribute of the requested type is returned, or null when there is none.
			return propertyInfo.GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool PropertyHasAttribute<TSource, TAttribute>(this TSource sourceObject, string propertyName)
			where TAttribute : class
		{
			// Looks the property up on the static type TSource, not on the runtime type of
			// sourceObject. A property that exists only on a derived runtime type is therefore not
			// found this way.
			return GetPropertyAttribute<TAttribute>(typeof(TSource), propertyName) != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TAttribute GetPropertyAttribute<TSource, TAttribute>(this TSource sourceObject, string propertyName)
			where TAttribute : class
		{
			return GetPropertyAttribute<TAttribute>(typeof(TSource), propertyName);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool PropertyHasAttribute<TAttribute>(this Type sourceType, string propertyName)
			where TAttribute : class
		{
			return GetPropertyAttribute<TAttribute>(sourceType, propertyName) != null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TAttribute GetPropertyAttribute<TAttribute>(this Type sourceType, string propertyName)
			where TAttribute : class
		{
			var propertyInfo = PropertyUtil.GetPropertyInfo(sourceType, propertyName);
			return propertyInfo.GetCustomAttributes(typeof(TAttribute), false).OfType<TAttribute>().FirstOrDefault();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object PropertyValue<TSource>(this TSource sourceObject, string propertyName)
		{
			return ReflectionUtil.RetrieveProperty(sourceObject, propertyName);
		}

		#endregion

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XNode Dump<TType>(this TType sourceObject)
		{
			// Each call gets a fresh visited set, so separate dumps do not affect each other.
			return BuildElement(sourceObject, 0, new HashSet<object>());
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static XNode BuildElement<TType>(TType sourceObject, int depth, HashSet<object> stack)
		{
			// In recursive calls TType is object, because enumerated items and property values are
			// typed as object. A nested null therefore renders as an Object element with a Null
			// child, not under its declared type name.
			if (sourceObject == null)
			{
				return new XElement(GetFriendlyTypeName(typeof(TType)), new XElement("Null"));
			}
			// This test comes before the IEnumerable branch. That order makes strings print as
			// text rather than as a list of characters. IConvertible values and other value types
			// are never added to the visited set, so repeats of them are never reported as cycles.
			if (sourceObject is IConvertible)
			{
				return new XText(Convert.ToString(sourceObject));
			}
			if (sourceObject.GetType().IsValueType)
			{
				return new XText(Convert.ToString(sourceObject));
			}
			// Dump starts at depth 0 and each nested property or item adds 1, so expansion stops
			// for objects reached deeper than level 10.
			if (depth > 10) return new XText("[Depth Exceeded]");

			// HashSet uses the object's own Equals and GetHashCode. Two distinct objects that
			// compare equal are therefore also reported as a cyclic reference, and entries are
			// never removed.
			if (!stack.Contains(sourceObject))
				stack.Add(sourceObject);
			else
				return new XText("[Cyclic Reference]");

			if (sourceObject is IEnumerable)
			{
				var enumeration = new XElement("Enumeration");
				var d = depth + 1;
				var count = 0;
				// The count is checked after each entry is added. The marker is therefore appended
				// after the 26th entry, when count first exceeds 25.
				foreach (var item in (IEnumerable)sourceObject)
				{
					enumeration.Add(new XElement("Entry", BuildElement(item, d, stack)));
					++count;
					if (count > 25)
					{
						enumeration.Add(new XElement("Entry", "...[First 25 Shown]..."));
						break;
					}
				}
				return enumeration;
			}

			var element = new XElement(GetFriendlyTypeName(sourceObject.GetType()));
			// Every public instance property is read, indexers included. An indexer read with no
			// arguments throws, and that exception, like any failing getter, is caught below. It
			// is written as CDATA under the property's name, so one bad property does not stop the
			// dump.
			foreach (var prop in sourceObject.GetType().GetProperties(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.GetProperty))
			{
				try
				{
					var value = prop.GetValue(sourceObject, null);
					element.Add(new XElement(prop.Name, BuildElement(value, depth + 1, stack)));
				}
				catch (Exception ex)
				{
					element.Add(new XElement(prop.Name, new XCData(Convert.ToString(ex))));
				}
			}
			return element;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetFriendlyTypeName(Type type)
		{
			// Arrays and generics are flattened into valid element names. For example, int[] gives
			// Int32_Array. Dictionary<string,int> strips the Dictionary`2 suffix at the backtick,
			// then the aggregate builds _String_Int32 from a seed of "_", and a trailing
			// underscore gives Dictionary_String_Int32_.
			if (type.IsArray) return GetFriendlyTypeName(type.GetElementType()) + "_Array";
			if (!type.IsGenericType) return type.Name;
			var name = new System.Text.StringBuilder();
			name.Append(type.Name.Substring(0, type.Name.LastIndexOf("`")));
			name.Append(type.GetGenericArguments().Aggregate("_", (aggregate, innerType) => aggregate + (aggregate == "_" ? string.Empty : "_") + GetFriendlyTypeName(innerType)));
			name.Append("_");
			return Convert.ToString(name);
		}
	}
}

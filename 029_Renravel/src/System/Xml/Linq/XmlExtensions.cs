/*
 * Helpers for LINQ to XML that read attributes and child elements as either required, throwing
 * ArgumentException when missing, or optional, returning null or a default. Text is converted to
 * IConvertible types through Convert.ChangeType. FindOrCreateElement supports writing. Most
 * readers check their container with Guard.NullArgument first, but FindOrCreateElement and
 * TryGetCDataValue do not. OptionalCDataElement delegates its search to TryGetCDataValue.
 */
using Renravel.Common.Utility;

using System.Linq;
using System.Runtime.CompilerServices;

namespace System.Xml.Linq
{
	/// <summary>
	/// Contains extensions for handling Xml
	/// </summary>
	public static class XmlExtensions
	{
		#region Required / Optional helpers
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string OptionalAttribute(this XElement element, XName attributeName)
		{
			Guard.NullArgument(element, nameof(element));

			// A missing attribute gives null, while a present but empty one gives an empty string.
			var attribute = element.Attribute(attributeName);
			return attribute?.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XElement FindOrCreateElement(this XContainer containerElement, XName elementName)
		{
			// Only direct children are searched, and the first match wins. A new element is
			// appended as the last child, so repeated calls return the same element instead of
			// adding duplicates.
			var element = containerElement.Element(elementName);
			if (element == null)
			{
				element = new XElement(elementName);
				containerElement.Add(element);
			}
			return element;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TResult OptionalAttribute<TResult>(this XElement element, XName attributeName)
			where TResult : IConvertible
		{
			// The fallback is default(TResult): 0 for numeric types and null for string.
			return element.OptionalAttribute(attributeName, default(TResult));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TResult OptionalAttribute<TResult>(this XElement element, XName attributeName, TResult defaultValue)
			where TResult : IConvertible
		{
			Guard.NullArgument(element, nameof(element));

			var attribute = element.Attribute(attributeName);
			// The default applies only when the attribute is absent. A present attribute is always
			// converted, so an empty or non-numeric value read as int throws FormatException.
			// Convert.ChangeType parses with the current culture.
			return attribute != null ? (TResult)Convert.ChangeType(attribute.Value, typeof(TResult)) : defaultValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string RequiredAttribute(this XElement element, XName attributeName)
		{
			Guard.NullArgument(element, nameof(element));

			var attribute = element.Attribute(attributeName);
			// The message includes the missing name, but the parameter reported is attributeName,
			// not the element.
			if (attribute == null) { throw new ArgumentException("Required attribute " + attributeName + " not found", nameof(attributeName)); }
			return attribute.Value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TResult RequiredAttribute<TResult>(this XElement element, XName attributeName)
			where TResult : IConvertible
		{
			Guard.NullArgument(element, nameof(element));

			var attribute = element.Attribute(attributeName);
			if (attribute == null) { throw new ArgumentException("Required attribute " + attributeName + " not found", nameof(attributeName)); }
			// Same conversion rules as the optional form. Text that cannot be converted throws
			// instead of returning a default.
			return (TResult)Convert.ChangeType(attribute.Value, typeof(TResult));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static XElement RequiredElement(this XContainer source, XName elementName)
		{
			Guard.NullArgument(source, nameof(source));

			var element = source.Element(elementName);
			// Only direct children count; a deeper element with the same name does not satisfy the
			// requirement.
			if (element == null) { throw new ArgumentException("Required element " + elementName + " not found", nameof(elementName)); }
			return element;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TResult OptionalElement<TResult>(this XContainer source, XName elementName)
			where TResult : IConvertible
		{
			return source.OptionalElement(elementName, default(TResult));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static TResult OptionalElement<TResult>(this XContainer source, XName elementName, TResult defaultValue)
			where TResult : IConvertible
		{
			Guard.NullArgument(source, nameof(source));
			Guard.NullArgument(elementName, nameof(elementName));

			var element = source.Element(elementName);
			// XElement.Value joins the text of all descendants, so an element with child elements
			// converts their concatenated text.
			return element != null ? (TResult)Convert.ChangeType(element.Value, typeof(TResult)) : defaultValue;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string OptionalCDataElement(this XContainer source, XName elementName)
		{
			Guard.NullArgument(source, nameof(source));
			Guard.NullArgument(elementName, nameof(elementName));

			var element = source.Element(elementName);
			string cDataValue;
			// Returns null both when the element is missing and when it has no CDATA section.
			if (element != null && element.TryGetCDataValue(out cDataValue)) { return cDataValue; }
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool TryGetCDataValue(this XElement element, out string cDataValue)
		{
			cDataValue = null;
			// Searches all descendant nodes, not only direct children, and takes the first CDATA
			// section in document order. Plain text content alone returns false.
			var cData = element.DescendantNodes().OfType<XCData>().FirstOrDefault();
			if (cData != null)
			{
				cDataValue = cData.Value;
				return true;
			}
			return false;
		}
		#endregion
	}
}

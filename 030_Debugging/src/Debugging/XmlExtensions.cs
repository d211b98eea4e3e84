/*
 * These LINQ to XML extension helpers read attributes and child elements. When an item is missing
 * they either fall back to a default or throw an ArgumentException that names it. The typed reads
 * convert the attribute text with Convert.ChangeType, and SanitizeXmlContent strips characters
 * that XML cannot hold.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Debugging
{
    public static class XmlExtensions
    {
        public static TResult OptionalAttribute<TResult>(this XElement element, XName attributeName)
            where TResult : IConvertible
        {
            // default(TResult) is 0 for numbers, false for bool and null for string.
            return element.OptionalAttribute(attributeName, default(TResult));
        }

        public static TResult OptionalAttribute<TResult>(this XElement element, XName attributeName, TResult defaultValue)
                    where TResult : IConvertible
        {
            var attribute = element.Attribute(attributeName);

            if (attribute == null)
            {
                return defaultValue;
            }

            // The default applies only when the attribute is missing. A value that is present but
            // cannot be converted, such as "abc" read as int, throws FormatException. The
            // conversion uses the current culture, so reading "1.5" as double depends on the
            // decimal separator.
            return (TResult)Convert.ChangeType(attribute.Value, typeof(TResult));
        }

        public static string RequiredAttribute(this XElement element, XName attributeName)
        {
            var attribute = element.Attribute(attributeName);

            if (attribute == null)
            {
                // The reported parameter name is "attributeName", while the message carries the
                // actual attribute name.
                throw new ArgumentException("Required attribute " + attributeName + " not found", nameof(attributeName));
            }

            return attribute.Value;
        }

        /// <summary>
        /// Get required attribute from the Element and return it
        /// </summary>
        public static TResult RequiredAttribute<TResult>(this XElement element, XName attributeName)
                   where TResult : IConvertible
        {
            var attribute = element.Attribute(attributeName);
            if (attribute == null)
            {
                throw new ArgumentException("Required attribute " + attributeName + " not found", nameof(attributeName));
            }

            // This uses the same conversion as OptionalAttribute: "12" gives 12 for int, and a
            // non-numeric value throws FormatException.
            return (TResult)Convert.ChangeType(attribute.Value, typeof(TResult));
        }

        public static XElement RequiredElement(this XContainer source, XName elementName)
        {
            // Only direct children are searched, and when several share the name the first one is
            // returned.
            var reqElement = source.Element(elementName);

            if (reqElement == null)
            {
                throw new ArgumentException("Required element " + elementName + " not found", nameof(elementName));
            }

            return reqElement;
        }

        public static string SanitizeXmlContent(this string content)
        {
            // XML doesn't support certain ASCII characters by the spec
            // So strip out \x00–\x08, \x0B–\x0C, \x0E–\x1F and \x7F
            // Cf. http://www.w3.org/TR/REC-xml/#charsets
            var invalidChars = @"[\x00-\x08\x0B\x0C\x0E-\x1F\x7F]";
            // Tab, line feed and carriage return are kept, so "a\x01b" becomes "ab". A null string
            // makes Regex.Replace throw ArgumentNullException.
            return Regex.Replace(content, invalidChars, string.Empty, RegexOptions.Compiled);
        }
    }
}

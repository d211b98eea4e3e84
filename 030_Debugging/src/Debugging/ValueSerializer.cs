/*
 * Converts runtime values to and from a small XML format rooted in a Value element, aimed at
 * showing values rather than restoring them exactly. Serialize sorts a value into one of five
 * kinds: a paged collection of primitives, undefined, null, text reduced from a primitive, or a
 * reference that names only the value's type. Deserialize reads the same flags back in a fixed
 * priority and returns a string, null, Undefined.Value, a TypeReference or a ListSubset. Both
 * directions share the name constants, and the class keeps no state.
 */
using System;
using System.Collections;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using Microsoft.CSharp.RuntimeBinder;

namespace Debugging
{
    internal static class ValueSerializer
    {
        #region Constants

        /// <summary>
        /// Default page size for collections: Serialize writes at most this many items unless the
        /// caller passes another count.
        /// </summary>
        public const int DEFAULT_ENUMERABLE_COUNT = 25;

        /// <summary>
        /// These names are the XML vocabulary that both Serialize and Deserialize use, so renaming
        /// one stops XML that was already written from being read back the same way.
        /// </summary>
        private const string ATTRIBUTE_COUNT = "Count";
        private const string ATTRIBUTE_ISCOLLECTION = "IsCollection";
        private const string ATTRIBUTE_ISNULL = "IsNull";
        private const string ATTRIBUTE_ISTYPEREFERENCE = "IsTypeReference";
        private const string ATTRIBUTE_ISUNDEFINED = "IsUndefined";
        private const string ATTRIBUTE_ISVALUE = "IsValue";
        private const string ATTRIBUTE_ITEM_INDEX = "Index";
        private const string ATTRIBUTE_START_INDEX = "Start";
        private const string ATTRIBUTE_TYPE_NAMESPACE = "Namespace";
        private const string ATTRIBUTE_TYPENAME = "TypeName";
        private const string ELEMENT_COLLECTION = "Collection";
        private const string ELEMENT_ITEM = "Item";
        private const string ELEMENT_VALUE = "Value";

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Deserialize(XElement element)
        {
            // Accepts either the Value element itself or a parent that holds it as a direct child.
            XElement valueElement = (element.Name == ELEMENT_VALUE) ? element : element.Element(ELEMENT_VALUE);

            bool isCollection = valueElement.OptionalAttribute<bool>(ATTRIBUTE_ISCOLLECTION);
            bool isUndefined = valueElement.OptionalAttribute<bool>(ATTRIBUTE_ISUNDEFINED);
            bool isNull = valueElement.OptionalAttribute<bool>(ATTRIBUTE_ISNULL);
            bool isTypeReference = valueElement.OptionalAttribute<bool>(ATTRIBUTE_ISTYPEREFERENCE);

            // The flags are tested in this priority, so an element flagged both as a collection
            // and as null is read as a collection. Plain values come back as their element text,
            // so a serialized bool returns as the string "Yes" or "No", not as a bool.
            if (isCollection)
                return DeserializeCollection(valueElement);
            else if (isUndefined)
                return Undefined.Value;
            else if (isNull)
                return null;
            else if (isTypeReference)
            {
                string type = valueElement.RequiredAttribute(ATTRIBUTE_TYPENAME);
                string ns = valueElement.RequiredAttribute(ATTRIBUTE_TYPE_NAMESPACE);

                return new TypeReference(type, ns);
            }
            else
                return valueElement.Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static XElement Serialize(object valueToSerialize, int startIndex = 0, int count = DEFAULT_ENUMERABLE_COUNT)
        {
            XElement element = new XElement(ELEMENT_VALUE);

            if (IsValidCollection(valueToSerialize))
            {
                element.Add(new XAttribute(ATTRIBUTE_ISCOLLECTION, true));

                // The type comes from the first generic argument of the runtime type. Arrays have
                // no generic arguments, so an int[] gets no TypeName or Namespace attributes, and
                // a Dictionary<string,int> records string.
                Type elementType = valueToSerialize.GetType().GetGenericArguments().FirstOrDefault();

                if (elementType != null)
                {
                    element.Add(
                        new XAttribute(ATTRIBUTE_TYPENAME, elementType.Name),
                        new XAttribute(ATTRIBUTE_TYPE_NAMESPACE, elementType.Namespace ?? string.Empty)
                    );
                }

                element.Add(SerializeCollection((IEnumerable)valueToSerialize, startIndex, count));
            }
            else
                AddValueToElement(valueToSerialize, element);

            return element;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IEnumerable Skip(IEnumerable enumerable, int count)
        {
            foreach (object item in enumerable)
            {
                // Items are yielded only once count has dropped to zero or below. With count 2
                // over a, b, c, the items a and b are dropped and c is yielded. A negative count
                // yields everything.
                if (count-- <= 0)
                    yield return item;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IEnumerable Take(IEnumerable enumerable, int count)
        {
            if (count <= 0)
                yield break;

            foreach (object item in enumerable)
            {
                yield return item;

                // Breaking right after the count-th item means the source is not pulled any
                // further than needed. With count 2 over a, b, c, the item c is never enumerated.
                if (--count == 0)
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ListSubset DeserializeCollection(XElement element)
        {
            // Missing type attributes become empty strings here, whereas a single type-reference
            // item requires them.
            TypeReference typeRef = new TypeReference(
                element.OptionalAttribute(ATTRIBUTE_TYPENAME, string.Empty),
                element.OptionalAttribute(ATTRIBUTE_TYPE_NAMESPACE, string.Empty)
            );

            XElement collectionElement = element.Element(ELEMENT_COLLECTION);

            ListSubset listSubset = new ListSubset(
                (int)collectionElement.Attribute(ATTRIBUTE_START_INDEX),
                (int)collectionElement.Attribute(ATTRIBUTE_COUNT),
                typeRef
            );

            // Descendants matches Item elements at any depth. Each value is placed by its own
            // Index attribute rather than by its position in the document.
            foreach (XElement itemElement in collectionElement.Descendants(ELEMENT_ITEM))
            {
                bool isNull = itemElement.OptionalAttribute<bool>(ATTRIBUTE_ISNULL);
                bool isTypeReference = itemElement.OptionalAttribute<bool>(ATTRIBUTE_ISTYPEREFERENCE);
                
                if (isNull)
                    listSubset.Add((int)itemElement.Attribute(ATTRIBUTE_ITEM_INDEX), null);
                else if (isTypeReference)
                {
                    string type = itemElement.RequiredAttribute(ATTRIBUTE_TYPENAME);
                    string ns = itemElement.RequiredAttribute(ATTRIBUTE_TYPE_NAMESPACE);

                    listSubset.Add((int)itemElement.Attribute(ATTRIBUTE_ITEM_INDEX), new TypeReference(type, ns));
                }
                else
                    listSubset.Add((int)itemElement.Attribute(ATTRIBUTE_ITEM_INDEX), itemElement.Value);
            }

            return listSubset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XElement SerializeCollection(IEnumerable enumerable, int startIndex, int count)
        {
            // Count records the requested page size, not the number of items written. With
            // startIndex 25 and count 25 over 30 items, Count is 25 but only Items 25 to 29
            // appear.
            XElement collection = new XElement(ELEMENT_COLLECTION,
                new XAttribute(ATTRIBUTE_START_INDEX, startIndex),
                new XAttribute(ATTRIBUTE_COUNT, count)
            );

            if (enumerable != null)
            {
                int index = startIndex;

                foreach (object itemValue in Take(Skip(enumerable, startIndex), count))
                {
                    XElement itemElement = new XElement(ELEMENT_ITEM,
                        new XAttribute(ATTRIBUTE_ITEM_INDEX, index++)
                    );

                    AddValueToElement(itemValue, itemElement);
                    collection.Add(itemElement);
                }
            }

            return collection;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void AddValueToElement(object value, XElement itemElement)
        {
            // Undefined is tested before null by reference equality. This keeps the undefined
            // marker distinct from a real null.
            if (value == Undefined.Value)
                itemElement.Add(new XAttribute(ATTRIBUTE_ISUNDEFINED, true));
            else if (value == null)
                itemElement.Add(new XAttribute(ATTRIBUTE_ISNULL, true));
            else if (TryConvertToPrimitive(value, out object convertedValue))
            {
                // A conversion that produces null, for example a runtime conversion to string that
                // yields null, is recorded the same way as a null value.
                if (convertedValue == null)
                    itemElement.Add(new XAttribute(ATTRIBUTE_ISNULL, true));
                else
                {
                    itemElement.Add(new XAttribute(ATTRIBUTE_ISVALUE, true));

                    // Convert.ToString formats with the current culture, so decimal and DateTime
                    // text depends on the culture of the machine doing the serializing.
                    string content = Convert.ToString(convertedValue);

                    // The text is put in a CDATA section after it has been sanitized.
                    itemElement.Add(new XCData(content.SanitizeXmlContent()));
                }
            }
            else
            {
                // A value that is neither a primitive nor convertible keeps only its type name and
                // namespace; its content is lost.
                itemElement.Add(
                    new XAttribute(ATTRIBUTE_ISTYPEREFERENCE, true),
                    new XAttribute(ATTRIBUTE_TYPENAME, value.GetType().Name),
                    new XAttribute(ATTRIBUTE_TYPE_NAMESPACE, value.GetType().Namespace ?? string.Empty)
                );
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsValidCollection(object instance)
        {
            // Only enumerables that implement a generic enumerable interface over a primitive type
            // count as collections; a string is a value, not a collection of chars.
            if (instance is IEnumerable && !(instance is string))
            {
                // Generic interfaces such as IDictionary<string,int> qualify because one of their
                // arguments (int) is primitive. List<string> and List<decimal> do not, because
                // string and decimal are not primitive; they fall through to AddValueToElement and
                // end up as type references, since they implement IList.
                if (instance.GetType().GetInterfaces()
                    .Where(type => type.IsGenericType && typeof(IEnumerable).IsAssignableFrom(type))
                    .SelectMany(type => type.GetGenericArguments())
                    .Any(type => type.IsPrimitive))
                {
                    return true;
                }
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryConvertToPrimitive(object value, out object convertedValue)
        {
            if (value == null)
            {
                convertedValue = null;
                return true;
            }

            // Lists and entity types are rejected before any conversion is tried. This sends them
            // to the type-reference branch even if a dynamic conversion would succeed.
            if (IsComplexType(value))
            {
                convertedValue = null;
                return false;
            }

            if (value is bool)
            {
                convertedValue = (bool)value ? "Yes" : "No";
                return true;
            }

            if (value is string)
            {
                convertedValue = (string)value;
                return true;
            }

            string typeName = value.GetType().Name;

            // The type-name checks are case-insensitive substring matches. Any type whose name
            // contains this text is tried as a string first, and this succeeds only if the runtime
            // binder finds a conversion to string.
            if (typeName.IndexOf("securedtext", StringComparison.CurrentCultureIgnoreCase) >= 0)
            {
                if (TryConvert<string>(value, out convertedValue))
                    return true;
            }

            // Money
            if (new[] { "currency", "decimal", "double", "single" }.Any(name => typeName.IndexOf(name, StringComparison.CurrentCultureIgnoreCase) >= 0))
            {
                // Types whose names suggest floating or monetary values go to decimal first, so a
                // double 3.7 keeps its fraction instead of being cut down by the long conversion
                // below. If this attempt fails, for example through overflow, the generic chain
                // below still runs.
                if (TryConvert<decimal>(value, out convertedValue))
                    return true;
            }

            // The fallbacks run in order: long, int, decimal, DateTime. The first that succeeds
            // wins, so an enum or a char becomes its numeric value as a long. A type with no
            // conversion to any of these, such as Guid, returns false.
            if (TryConvert<long>(value, out convertedValue))
                return true;

            if (TryConvert<int>(value, out convertedValue))
                return true;

            if (TryConvert<decimal>(value, out convertedValue))
                return true;

            if (TryConvert<DateTime>(value, out convertedValue))
                return true;

            convertedValue = null;

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsComplexType(object value)
        {
            Type type = value.GetType();

            // IList covers arrays and List<T>.
            if (typeof(IList).IsAssignableFrom(type))
                return true;

            // Derivation may have many levels of inheritance, so we need go up the chain.
            for (Type baseType = type.BaseType; baseType != null; baseType = baseType.BaseType)
            {
                // The base type is matched by name only, and every ancestor up to object is
                // checked.
                if (baseType.Name == "DomainEntity")
                    return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool TryConvert<TTarget>(object value, out object convertedValue)
        {
            convertedValue = null;

            try
            {
                // Casting through dynamic lets the runtime binder apply explicit and user-defined
                // conversions chosen by the value's actual type.
                convertedValue = (TTarget)(dynamic)value;

                return true;
            }
            catch (RuntimeBinderException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (InvalidCastException)
            {
            }

            return false;
        }

        #endregion
    }
}

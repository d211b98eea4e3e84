/*
 * Resolves a path of member names, each with an optional numeric index, against an object graph by
 * reflection. GetPropertyPathValue walks the segments in turn. For each one it splits the segment
 * into member and index, reads the instance property with that exact name, public or non-public,
 * and then applies the index through GetIndexedValue. A missing property or an index that cannot
 * be parsed yields Undefined.Value.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;

using Debugging;

namespace ObjectPaths
{
    internal static class PropertyPathExtensions
    {
        /// <summary>
        /// Example: "Items[2]" gives member "Items" and index "2", while "Name" gives member "Name"
        /// and an empty index group.
        /// </summary>
        private static readonly Regex PathSegmentRegex = new Regex(@"(?<member>[^\[]+)(?:\[(?<index>[0-9]+)\])?");

        public static IEnumerable<PropertyInfo> GetAllProperties(this object obj)
        {
            // Returning an empty set for null makes a later property lookup fail, and that failure
            // becomes Undefined.Value.
            return obj == null
                       ? Enumerable.Empty<PropertyInfo>()
                       : obj.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetProperty);
        }

        /// <summary>
        /// Reads an array by position; other types use the first public indexed property with the
        /// index passed as an int, so an indexer keyed by another type fails inside GetValue.
        /// </summary>
        public static object GetIndexedValue(this object obj, int index)
        {
            var array = obj as Array;
            if (array != null)
            {
                return array.GetValue(index);
            }
            var indexer = obj.GetType().GetProperties().FirstOrDefault(propertyInfo => propertyInfo.GetIndexParameters().Length != 0);
            if (indexer != null)
            {
                return indexer.GetValue(obj, new object[] { index });
            }
            throw new InvalidOperationException("No indexer exists");
        }

        public static object GetPropertyPathValue(this object obj, string[] path)
        {
            var current = obj;
            if (obj != null && path != null && path.Length > 0)
            {
                foreach (var segment in path)
                {
                    // An empty segment produces no matches, so matches[0] throws
                    // ArgumentOutOfRangeException.
                    var matches = PathSegmentRegex.Matches(segment).Cast<Match>().ToList();
                    var memberName = matches[0].Groups["member"].Value.Trim();

                    var indexText = matches[0].Groups["index"].Value;
                    // -1 marks a segment that has no index.
                    var index = -1;
                    // The regex admits digits only, so parsing fails only on overflow; for example
                    // "Items[99999999999]" returns Undefined.Value.
                    if (!string.IsNullOrEmpty(indexText) && !int.TryParse(indexText, out index))
                    {
                        return Undefined.Value;
                    }

                    // The name comparison is case-sensitive, and the first property with that name
                    // is used.
                    var property = GetAllProperties(current).FirstOrDefault(propertyInfo => propertyInfo.Name == memberName);
                    if (property == null)
                    {
                        return Undefined.Value;
                    }

                    current = property.GetValue(current, null);

                    // A null value skips indexing. If more segments follow, the next lookup finds
                    // no properties and returns Undefined.Value; on the last segment the result is
                    // null.
                    if (index > -1 && current != null)
                    {
                        current = current.GetIndexedValue(index);
                    }
                }
            }

            // A null or empty path, or a null obj, returns obj unchanged.
            return current;
        }
    }
}

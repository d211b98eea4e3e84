using System;
using System.Collections.Generic;
using System.Linq;

namespace VelroLor.Data
{
    /// <summary>
    /// Type inspection for the query provider.
    /// </summary>
    internal static class TypeHelper
    {
        /// <summary>
        /// The element type of a sequence type (T of IEnumerable&lt;T&gt;), or the type itself when it is no sequence.
        /// </summary>
        internal static Type GetElementType(Type sequenceType)
        {
            var enumerableType = sequenceType.IsGenericType && sequenceType.GetGenericTypeDefinition() == typeof(IEnumerable<>)
                ? sequenceType
                : sequenceType.GetInterfaces().FirstOrDefault(type => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            return enumerableType == null ? sequenceType : enumerableType.GetGenericArguments()[0];
        }
    }
}

using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Renravel.Common.Utility.ExternalBehavior.GrpcService
{
    internal static class NamingHelper
    {
        /// <summary>
        /// A proto name as a C# variable name: "order_id" and "OrderId" both give "orderId".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string ToVariableName(string name)
        {
            var words = name.Split(new[] { '_', '.' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Concat(words.Select(word => word.ToPascalCase())).FirstCharToLower();
        }
    }
}

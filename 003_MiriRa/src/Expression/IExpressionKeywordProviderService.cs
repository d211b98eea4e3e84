/*
 * Exposes a sequence of keyword strings through a single read-only property.
 */
#region

using System.Collections.Generic;

#endregion

namespace MiriRa.Expression
{
    public interface IExpressionKeywordProviderService
    {
        IEnumerable<string> Keywords { get; }
    }
}

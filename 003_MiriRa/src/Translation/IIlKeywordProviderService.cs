/*
 * Declares a single read-only sequence of keyword strings.
 */
using System.Collections.Generic;

namespace MiriRa.Translation
{
    public interface IIlKeywordProviderService
    {
        IEnumerable<string> Keywords { get; }
    }
}

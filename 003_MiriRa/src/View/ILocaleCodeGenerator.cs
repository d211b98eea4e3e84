using System.Collections.Generic;
using Renravel.Common.Identifiers;
using MiriRa.BoundedContext;
using MiriRa.Localization;

namespace MiriRa.View
{
    /// <summary>
    /// Specifies the contract for things that generated the code for a locale definition
    /// </summary>
    public interface ILocaleCodeGenerator
    {
        /// <summary>
        /// Generates code for a locale definition
        /// </summary>
        /// <param name="locale">The locale</param>
        /// <param name="isPreview">Whether or not this is for Preview</param>
        /// <param name="localeEntries">The locale entries to generate</param>
        /// <param name="operatingContext">The operating context of the operation</param>
        /// <returns>Generated locale code</returns>
        string Generate(string locale, bool isPreview, IDictionary<string, LocaleEntry> localeEntries, IOperatingContext operatingContext);
    }
}

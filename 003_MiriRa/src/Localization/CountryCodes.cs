using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MiriRa.Localization
{
    /// <summary>
    /// The two-letter ISO country codes a localized library's namespace may end with (e.g. "Orders.DE").
    /// </summary>
    public static class CountryCodes
    {
        private static readonly Lazy<HashSet<string>> codes = new Lazy<HashSet<string>>(() =>
            new HashSet<string>(CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                                           .Select(culture => new RegionInfo(culture.Name).TwoLetterISORegionName),
                                StringComparer.Ordinal));

        public static bool Contains(string code)
        {
            return code != null && codes.Value.Contains(code);
        }
    }
}

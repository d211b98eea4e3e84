/*
 * Queries over locale definitions on top of the shared model definition service base, scoped by
 * library, locale code or operating context.
 */
#region

using System.Collections.Generic;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;

#endregion

namespace MiriRa.Localization
{
    public interface ILocaleDefinitionService : IModelDefinitionServiceBase<ILocaleDefinition>
    {
        /// <summary>
        /// Returns a dictionary that maps string keys to locale entries for a single locale code
        /// within the given library.
        /// </summary>
        IDictionary<string, LocaleEntry> FindAggregateLocaleEntries(ILibraryDefinition libraryDefinition, string localeCode, IOperatingContext operatingContext);

        IEnumerable<string> FindAllTranslationKeys(string localeCode, IOperatingContext operatingContext);

        IEnumerable<string> FindCurrentPopulatedLocales(ILibraryDefinition libraryDefinition, IOperatingContext operatingContext);

        ILocaleDefinition FindLocaleDefinition(ILibraryDefinition libraryDefinition, string localeCode);

        IEnumerable<ILocaleDefinition> FindLocaleDefinitions(ILibraryDefinition libraryDefinition, IOperatingContext operatingContext);

        /// <summary>
        /// Unlike the other queries, this one takes a project definition together with the library
        /// instead of an operating context.
        /// </summary>
        IEnumerable<string> FindSupportedLocales(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition);
    }
}

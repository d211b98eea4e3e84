/*
 * Loads, looks up, merges and saves locale definitions, each a set of translation entries tied to
 * a library and a locale code. LoadModelDefinitions deserializes stored XML into the base class's
 * ModelDefinitions store. The query methods read that store back through RetrieveDefinitions or
 * FindById and filter it by library, dependency set or locale code. FindSupportedLocales is the
 * exception: it reads locale codes from the enumeration entries of a configured entity, not from
 * stored definitions. Persist runs the same serializer in the other direction, and every public
 * method past the constructor logs any exception with context and rethrows it unchanged.
 */
using Renravel.Common;
using Renravel.Common.Attribute;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Configuration;
using MiriRa.Entity;
using MiriRa.Enumeration;
using MiriRa.Project;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MiriRa.Localization
{
    [Singleton]
    public class LocaleDefinitionService : ModelDefinitionServiceBase<ILocaleDefinition>, ILocaleDefinitionService
    {
        #region Fields

        /// <summary>
        /// The injected serializer is used both when loading definitions from XML and when writing
        /// them back, so the two formats stay symmetric.
        /// </summary>
        private readonly ILocaleDefinitionXmlSerializer _localeDefinitionXmlSerializer;

        #endregion

        #region Properties

        /// <summary>
        /// Resolved through the service factory on each access, so callers get whatever singleton
        /// the factory has registered for the interface.
        /// </summary>
        public static ILocaleDefinitionService Current => ServiceFactory.Current.GetSingleton<ILocaleDefinitionService>();

        public override ModelType ModelType => ModelType.Locale;

        #endregion

        #region Constructors

        public LocaleDefinitionService(ILocaleDefinitionXmlSerializer localeDefinitionXmlSerializer)
        {
            _localeDefinitionXmlSerializer = localeDefinitionXmlSerializer;
        }

        #endregion

        #region ILocaleDefinitionService Members

        public override void LoadModelDefinitions(IList<ModelDefinitionDco> modelDefinitionDcos, IOperatingContext operatingContext)
        {
            try
            {
                foreach (var modelDefinitionDco in modelDefinitionDcos)
                {
                    // The DCO's library is passed alongside the XML. A null result is skipped
                    // without error, so one unreadable definition does not stop the rest of the
                    // batch.
                    var localeDefinition = _localeDefinitionXmlSerializer.Deserialize(modelDefinitionDco.ModelDefinitionXml, modelDefinitionDco.Library);
                    
                    if (localeDefinition != null)
                    {
                        // Each definition is stored under its own Id within the given operating
                        // context, and later lookups depend on that key.
                        ModelDefinitions.Add(localeDefinition.Id, localeDefinition, operatingContext);
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "loading view definitions");

                throw;
            }
        }

        public ILocaleDefinition FindLocaleDefinition(ILibraryDefinition libraryDefinition, string localeCode)
        {
            try
            {
                // The key is built from the library id and the locale code, for example the
                // library's id plus "en-GB". A definition is found only if its Id was formed the
                // same way.
                return FindById(new CompoundIdentifier(libraryDefinition.Id, new StringIdentifier(localeCode)));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding locale definition for the library [{0}] and locale [{1}]", libraryDefinition, localeCode);

                throw;
            }
        }

        public IEnumerable<ILocaleDefinition> FindLocaleDefinitions(ILibraryDefinition libraryDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Where is deferred, so the filter runs when the caller enumerates the result. The
                // static Equals lets a definition with a null library be compared without
                // throwing.
                return RetrieveDefinitions(operatingContext).Where(localeDefinition => Equals(localeDefinition.LibraryDefinition, libraryDefinition));
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving locale definitions for the library [{0}]", libraryDefinition);

                throw;
            }
        }

        public IEnumerable<string> FindSupportedLocales(IProjectDefinition projectDefinition, ILibraryDefinition libraryDefinition)
        {
            try
            {
                var settings = Settings.Current;

                // The entity name comes from settings. The as cast turns an entity that is missing
                // or not an enumeration into null, which yields an empty result.
                var localeProviderEntityDefinition = EntityDefinitionService.Current.FindMostDerivedEntity(settings.LocaleProviderEntityName, libraryDefinition.Context) as IEnumerationEntityDefinition;

                if (localeProviderEntityDefinition != null)
                {
                    var supportedLocales = new List<string>();

                    foreach (var enumerationEntry in localeProviderEntityDefinition.EnumerationEntries)
                    {
                        string localeCode;

                        // Entries that lack the configured property or hold an empty code are
                        // skipped. Duplicate codes are kept in the order they appear.
                        if (enumerationEntry.DataValues.TryGetValue(settings.LocaleProviderEntityPropertyName, out localeCode) && localeCode.IsNotEmpty())
                        {
                            supportedLocales.Add(localeCode);
                        }
                    }

                    return supportedLocales;
                }

                return Enumerable.Empty<string>();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "finding the supported locales for the library [{0}]", libraryDefinition);

                throw;
            }
        }

        public IEnumerable<string> FindCurrentPopulatedLocales(ILibraryDefinition libraryDefinition, IOperatingContext operatingContext)
        {
            try
            {
                // Contains the library and its listed dependencies. Because the locale codes go
                // into a set, a code populated in several of these libraries appears once.
                var libraryDefinitions = new HashSet<ILibraryDefinition>(libraryDefinition.Dependencies) { libraryDefinition };

                var populatedLocales = new HashSet<string>();

                foreach (var localeDefinition in RetrieveDefinitions(operatingContext).Where(localeDefinition => libraryDefinitions.Contains(localeDefinition.LibraryDefinition)))
                {
                    populatedLocales.Add(localeDefinition.LocaleCode);
                }

                return populatedLocales;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving current populated locales for [{0}]", libraryDefinition);

                throw;
            }
        }

        public IDictionary<string, LocaleEntry> FindAggregateLocaleEntries(ILibraryDefinition libraryDefinition, string localeCode, IOperatingContext operatingContext)
        {
            try
            {
                // Order matters here. Dependencies come first and the library itself last, so
                // later writes to the dictionary overwrite earlier ones. If a dependency maps
                // "Save" to "Save" and the library maps it to "Store", the result holds "Store".
                var libraryDefinitions = LibraryDefinitionService.Current.RetrieveOrderedDependencies(libraryDefinition).ToList();

                libraryDefinitions.Add(libraryDefinition);

                var localeEntries = new Dictionary<string, LocaleEntry>();

                foreach (var definition in libraryDefinitions)
                {
                    // Only the first definition of each library whose code matches exactly, with
                    // case-sensitive ==, contributes entries.
                    var localeDefinition = FindLocaleDefinitions(definition, operatingContext).FirstOrDefault(entry => entry.LocaleCode == localeCode);

                    if (localeDefinition != null)
                    {
                        foreach (var localeDefinitionEntry in localeDefinition.Entries)
                        {
                            localeEntries[localeDefinitionEntry.TranslationKey] = localeDefinitionEntry;
                        }
                    }
                }

                return localeEntries;
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving aggregate locale entries for library [{0}] for the locale [{1}]", libraryDefinition, localeCode);
                
                throw;
            }
        }

        public IEnumerable<string> FindAllTranslationKeys(string localeCode, IOperatingContext operatingContext)
        {
            try
            {
                // An empty locale code is rejected before any definitions are scanned.
                Guard.EmptyArgument(localeCode, nameof(localeCode));

                // Unlike the library-scoped methods, this scans definitions from every library,
                // and the set then merges keys that repeat across them.
                var localeDefinitions = RetrieveDefinitions(operatingContext).Where(localeDefinition => string.Equals(localeDefinition.LocaleCode, localeCode));

                var translationKeys = new HashSet<string>();

                foreach (var localeDefinition in localeDefinitions)
                {
                    translationKeys.AddRange(localeDefinition.Entries.Select(localeEntry => localeEntry.TranslationKey));
                }

                // Materialized into a list, so the caller gets a snapshot and not a deferred
                // query.
                return translationKeys.ToList();
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "retrieving available translation keys");

                throw;
            }
        }

        public override void Persist(ILocaleDefinition localeDefinition)
        {
            try
            {
                // The definition is serialized first, then the text is handed to the base Persist
                // together with the path taken from its persistence details.
                Persist(_localeDefinitionXmlSerializer.Serialize(localeDefinition), localeDefinition.PersistencePathDetails.GetPersistencePath());
            }
            catch (Exception exception)
            {
                ExceptionLogger.LogException(exception, "persisting locale definition [{0}]", localeDefinition);

                throw;
            }
        }

        #endregion
    }
}

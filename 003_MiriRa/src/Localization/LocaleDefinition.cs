using Renravel.Dal.Interface.DataCarrier.Project;
using System;
using Renravel.Common;
using Renravel.Common.Identifiers;
using Renravel.Common.ServiceLocation;
using Renravel.Common.Utility;
using Renravel.Dal.Interface.DataCarrier;
using MiriRa.BoundedContext;
using MiriRa.Common;
using MiriRa.Project;
using MiriRa.TypeDefinition;

namespace MiriRa.Localization
{
    /// <summary>
    /// Represents a localization file
    /// </summary>
    public class LocaleDefinition : ModelDefinition<ILocaleDefinition>, ILocaleDefinition
    {
        private string _localeCode;

        /// <summary>
        /// The locale of a library: its id is the library's id keyed by the locale code, as LocaleDefinitionService looks it up.
        /// </summary>
        public LocaleDefinition(string localeCode, LibraryDco libraryDco)
            : base(localeCode, new CompoundIdentifier(libraryDco.Id, new StringIdentifier(localeCode)), libraryDco, new NamespaceInfo(new LazyLibraryDefinition(libraryDco), ModelType.Locale))
        {
            _localeCode = localeCode;
        }
        private LocaleEntryCollection _entries;

        /// <summary>
        /// Custom serialization/deserialization mechanism for locale files
        /// </summary>
        private ILocaleDefinitionXmlSerializer LocaleSerializer =>
            _localeSerializer ?? (_localeSerializer = ServiceFactory.Current.Create<ILocaleDefinitionXmlSerializer>());
        /// <summary>
        /// Created on first use through the service factory and then reused for every clone of this
        /// instance.
        /// </summary>
        private ILocaleDefinitionXmlSerializer _localeSerializer;


        /// <inheritdoc />
        public override ModelType ModelType => ModelType.Locale;

        /// <inheritdoc />
        public override PersistencePathDetailsDco PersistencePathDetails
        {
            get
            {
                // The locale code is the identifier in the storage path, so a change to LocaleCode
                // also changes where this file is stored.
                return new PersistencePathDetailsDco(ProjectDefinition.Current.ProjectDco, LibraryDefinition.LibraryDco, this.ComponentType, this.ModelType, new StringIdentifier(this.LocaleCode));
            }
        }

        /// <summary>
        /// Gets or sets the locale code
        /// </summary>
        public string LocaleCode
        {
            get => _localeCode;
            set
            {
                // An ordinal comparison means a change in case alone counts as a real change and
                // raises notifications.
                if (!string.Equals(_localeCode, value, StringComparison.Ordinal))
                {
                    // The guard runs only when the value actually differs, so setting the same
                    // value on an immutable model is harmless.
                    Guard.State(IsImmutable, () => "Cannot modify an immutable model: " + this);
                    _localeCode = value;
                    // Path details are raised before LocaleCode because the path is derived from
                    // the code.
                    OnPropertyChanged(nameof(PersistencePathDetails));
                    OnPropertyChanged(nameof(LocaleCode));
                }              
            }
        }

        /// <summary>
        /// Gets or sets the list of locale entries
        /// </summary>
        public LocaleEntryCollection Entries
        {
            get => _entries;
            set
            {
                // Equals on the collection decides change; assigning the same instance raises no
                // event and skips the immutability guard.
                if (!Equals(_entries, value))
                {
                    Guard.State(IsImmutable, () => "Cannot modify an immutable model: " + this);
                    _entries = value;
                    OnPropertyChanged(nameof(Entries));
                }
            }
        }

        /// <inheritdoc />
        public override TypeDefinitionAdapter CreateTypeDefinitionAdapter(IOperatingContext operatingContext)
        {
            try
            {
                //locale files are never ready to be compiled
                return null;
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "creating type definition");
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <inheritdoc />
        public override object Clone()
        {
            try
            {
                // Cloning goes through a serialize and deserialize round trip, so the clone shares
                // no entry objects with this instance.
                var newLocale = (LocaleDefinition)LocaleSerializer.Deserialize(LocaleSerializer.Serialize(this), LibraryDefinition.LibraryDco);

                // The clone is made mutable even when the source is immutable, so callers can edit
                // it.
                newLocale.SetImmutability(false);
                newLocale.IsClone = true;
                return newLocale;
            }
            catch (Exception exc)
            {
                ExceptionLogger.LogException(exc, "creating clone of locale [{0}]", this);
                throw; //ExceptionLogger.LogException will have wrapped the original. We simply want to rethrow, because our plumbing looks after it from here.
            }
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return $"LocaleCode: {this.LocaleCode} Library: {LibraryDefinition}, Id: {Id}";
        }

        /// <inheritdoc />
        protected override void PerformModelSpecificUpdateFrom(ILocaleDefinition sourceModelDefinition, IOperatingContext operatingContext)
        {
            // The code is set before the entries are rebuilt so the collection below gets the new
            // code.
            LocaleCode = sourceModelDefinition.LocaleCode;
            // The existing collection is cleared and refilled in place instead of being replaced,
            // so anything holding a reference to Entries sees the new contents.
            Entries.RemoveAllEntries();
            Entries.LocaleCode = LocaleCode;
            foreach (LocaleEntry localeEntry in sourceModelDefinition.Entries)
            {
                Entries.Add(localeEntry.TranslationKey, localeEntry.Value, localeEntry.IsAutoTranslated);
            }
        }
    }
}

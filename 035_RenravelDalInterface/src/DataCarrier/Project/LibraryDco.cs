/*
 * Describes a library: its type, a name fixed at construction, a description, the identifiers of
 * the libraries it depends on, a parent library identifier and a localization country code. The
 * library identifier is handed to the IdentifierProvider base, so it is held there and not in
 * these fields.
 */
namespace Renravel.Dal.Interface.DataCarrier.Project
{
    using System.Collections.Generic;

    using Renravel.Common;
    using Renravel.Common.Identifiers;

    public class LibraryDco : IdentifierProvider
    {
        #region Fields

        private LibraryType libraryType;

        private string name;

        private string description;

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        private IEnumerable<Identifier> dependentUponLibraryIds;

        private Identifier parentLibraryId;

        private string localizationCountryCode;

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the type of this library.
        /// </summary>
        public LibraryType LibraryType
        {
            get => this.libraryType;
            set => this.libraryType = value;
        }

        /// <summary>
        /// The setter is private and only the constructor calls it, so the name cannot change after
        /// creation.
        /// </summary>
        public string Name
        {
            get => this.name;
            private set => this.name = value;
        }

        public string Description
        {
            get => this.description;
            set => this.description = value;
        }

        public IEnumerable<Identifier> DependentUponLibraryIds
        {
            get => this.dependentUponLibraryIds;
            set => this.dependentUponLibraryIds = value;
        }

        public Identifier ParentLibraryId
        {
            get => this.parentLibraryId;
            set => this.parentLibraryId = value;
        }

        public string LocalizationCountryCode
        {
            get => this.localizationCountryCode;
            set => this.localizationCountryCode = value;
        }

        #endregion

        #region Constructors and Destructors

        public LibraryDco(LibraryType libraryType, Identifier libraryId, string name)
            : base(libraryId)
        {
            this.LibraryType = libraryType;
            this.Name = name;
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Leaves out the identifier, description, dependencies and parent, so two libraries that
        /// differ only in those print the same.
        /// </summary>
        public override string ToString()
        {
            return $"Name: {this.Name}, LocalizationCountryCode: {this.LocalizationCountryCode}, LibraryType: {this.LibraryType}";
        }
        #endregion
    }
}

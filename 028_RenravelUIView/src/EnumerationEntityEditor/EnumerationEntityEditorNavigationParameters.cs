/*
 * Carries the enumeration editor's inputs through navigation. One constructor starts a new
 * enumeration in a given library with a freshly generated id. The other rebuilds the values from
 * Prism navigation query parameters, reading each one under its property's name. Identifier
 * strings are parsed back into Identifier values, and missing or empty entries leave the matching
 * property unassigned.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.EnumerationEntityEditor
{
    public class EnumerationEntityEditorNavigationParameters : RenravelNavigationParameters
    {
        #region Ctor

        /// <summary>
        /// This constructor is used when no query exists yet. Only the library is known, so the
        /// enumeration gets a new GUID-based identifier and the other properties stay unset.
        /// </summary>
        public EnumerationEntityEditorNavigationParameters(Identifier libraryId)
        {
            LibraryId = libraryId;
            EnumerationId = GuidIdentifier.NewGuid;
        }

        public EnumerationEntityEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
            : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            string name = navigationUriQueryParameters.GetValue<string>(nameof(Name));
            string categoryName = navigationUriQueryParameters.GetValue<string>(nameof(CategoryName));
            // The keys come from nameof, so renaming any of these properties changes which query
            // entry it is read from.
            string enumerationIdString = navigationUriQueryParameters.GetValue<string>(nameof(EnumerationId));
            string libraryIdString = navigationUriQueryParameters.GetValue<string>(nameof(LibraryId));
            string mergedFromIdString = navigationUriQueryParameters.GetValue<string>(nameof(MergedFromId));
            string namespaceExtension = navigationUriQueryParameters.GetValue<string>(nameof(NamespaceExtension));

            Name = name;
            CategoryName = categoryName;
            // Empty or missing strings are skipped rather than parsed, so the three identifiers
            // keep their defaults when the query omits them. Name and CategoryName above are
            // copied as read, even when absent.
            if (enumerationIdString.IsNotEmpty())
            {
                EnumerationId = Identifier.Parse(enumerationIdString);
            }
            if (libraryIdString.IsNotEmpty())
            {
                LibraryId = Identifier.Parse(libraryIdString);
            }
            if (mergedFromIdString.IsNotEmpty())
            {
                MergedFromId = Identifier.Parse(mergedFromIdString);
            }
            if (namespaceExtension.IsNotEmpty())
            {
                NamespaceExtension = namespaceExtension;
            }
        }

        #endregion

        #region Properties

        public Identifier EnumerationId { get; set; }

        public Identifier LibraryId { get; private set; }

        public string NamespaceExtension { get; set; }

        public string Name { get; set; }

        public string CategoryName { get; set; }

        public Identifier MergedFromId { get; set; }

        #endregion
    }
}

/*
 * Carries the target of a navigation to the external reference editor: a library id, a reference
 * id, an optional namespace extension and an optional category name. Callers build it from ids,
 * where a null reference id means a new reference with a fresh GUID. Alternatively it is rebuilt
 * from navigation URI query parameters.
 */
using System;
using Renravel.Infrastructure.Navigation;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Prism.Regions;

namespace Renravel.UI.View.ExternalReferenceEditor {
    public class ExternalReferenceEditorNavigationParameters : RenravelNavigationParameters {
        public Identifier LibraryId { get; private set; }
        public Identifier ExternalReferenceId { get; private set; }
        public string NamespaceExtension { get; private set; }
        public string CategoryName { get; set; }

        public ExternalReferenceEditorNavigationParameters(Identifier libraryId, Identifier externalReferenceId) {
            LibraryId = libraryId;
            // A null id is replaced by a new GUID identifier, so ExternalReferenceId is never null
            // after this constructor.
            ExternalReferenceId = externalReferenceId ?? GuidIdentifier.NewGuid;
        }

        /// <summary>
        /// A new external reference in the library, under the given namespace extension.
        /// </summary>
        public ExternalReferenceEditorNavigationParameters(Identifier libraryId, string namespaceExtension) : this(libraryId, (Identifier)null) {
            // The chained call passes a null id that is cast to Identifier to pick the id
            // overload, so a fresh GUID has already been assigned here.
            NamespaceExtension = namespaceExtension;
        }

        public ExternalReferenceEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters) {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));
            // Missing or empty query values leave LibraryId, NamespaceExtension and
            // ExternalReferenceId at null. Unlike the id constructor, no GUID is generated on this
            // path.
            string libraryIdText = navigationUriQueryParameters.GetValue<string>("LibraryId");
            if (libraryIdText.IsNotEmpty()) LibraryId = Identifier.Parse(libraryIdText);
            string namespaceExentionText = navigationUriQueryParameters.GetValue<string>("NamespaceExtension");
            if (namespaceExentionText.IsNotEmpty()) NamespaceExtension = namespaceExentionText;
            string externalReferenceIdText = navigationUriQueryParameters.GetValue<string>("ExternalReferenceId");
            if (externalReferenceIdText.IsNotEmpty()) ExternalReferenceId = Identifier.Parse(externalReferenceIdText);
            // CategoryName is assigned even when the value is absent.
            CategoryName = navigationUriQueryParameters.GetValue<string>("CategoryName");

        }
    }
}

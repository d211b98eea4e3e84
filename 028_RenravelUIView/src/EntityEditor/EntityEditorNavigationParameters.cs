/*
 * Holds the inputs for opening the entity editor. It is built either directly for a new entity in
 * a given library or from navigation query parameters. The direct constructor generates a fresh
 * GUID identifier. The query constructor reads each value as a string keyed by its property name,
 * copies Name and CategoryName as they are, and sets the identifiers and NamespaceExtension only
 * when their strings pass IsNotEmpty.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.EntityEditor
{
    public class EntityEditorNavigationParameters : RenravelNavigationParameters
    {
        public Identifier EntityId { get; set; }
        /// <summary>
        /// Only the constructors assign this, so the target library cannot change after
        /// construction.
        /// </summary>
        public Identifier LibraryId { get; private set; }
        public string NamespaceExtension { get; set; }

        public Identifier BasedOnEntityId { get; set; }
        public string Name { get; set; }

        public string CategoryName { get; set; }


        public EntityEditorNavigationParameters(Identifier libraryId)
        {
            LibraryId = libraryId;
            // A new editor session gets its own freshly generated id; BasedOnEntityId is left
            // unset.
            EntityId = GuidIdentifier.NewGuid;
        }

        public EntityEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            var name = navigationUriQueryParameters.GetValue<string>(nameof(Name));
            var categoryName = navigationUriQueryParameters.GetValue<string>(nameof(CategoryName));
            var entityId = navigationUriQueryParameters.GetValue<string>(nameof(EntityId));
            var libraryId = navigationUriQueryParameters.GetValue<string>(nameof(LibraryId));
            var basedOnEntityId = navigationUriQueryParameters.GetValue<string>(nameof(BasedOnEntityId));
            var namespaceExtension = navigationUriQueryParameters.GetValue<string>(nameof(NamespaceExtension));

            Name = name;
            CategoryName = categoryName;

            // A missing or empty query value leaves the property at its default, so a query
            // without a LibraryId key leaves LibraryId unset.
            if (entityId.IsNotEmpty())
                EntityId = Identifier.Parse(entityId);

            if (libraryId.IsNotEmpty())
                LibraryId = Identifier.Parse(libraryId);

            if (basedOnEntityId.IsNotEmpty())
                BasedOnEntityId = Identifier.Parse(basedOnEntityId);

            if (namespaceExtension.IsNotEmpty())
                NamespaceExtension = namespaceExtension;
        }
    }
}

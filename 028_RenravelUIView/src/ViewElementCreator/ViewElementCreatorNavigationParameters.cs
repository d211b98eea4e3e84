/*
 * Builds the creator's start-up arguments either from Prism navigation query parameters, read by
 * key, or directly from a library identifier.
 */
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

using System;

namespace Renravel.UI.View.ViewElementCreator
{
    public class ViewElementCreatorNavigationParameters : RenravelNavigationParameters
    {
        public Identifier LibraryId { get; private set; }

        public String CategoryName { get; private set; }

        public ViewElementCreatorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            // Both values are read as strings under keys equal to the property names, so renaming
            // either property changes the query key that must be supplied.
            var categoryName = navigationUriQueryParameters.GetValue<String>(nameof(CategoryName));
            var libraryId = navigationUriQueryParameters.GetValue<String>(nameof(LibraryId));
            
            CategoryName = categoryName;

            // An empty library id is not parsed and leaves LibraryId null.
            if (libraryId.IsNotEmpty())
            {
                LibraryId = Identifier.Parse(libraryId);
            }
        }
        
        public ViewElementCreatorNavigationParameters(Identifier libraryId)
        {
            Guard.NullArgument(libraryId, nameof(libraryId));

            LibraryId = libraryId;
        }
    }
}

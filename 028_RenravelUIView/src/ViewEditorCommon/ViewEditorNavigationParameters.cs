/*
 * Holds the library id, view id and category name for navigating to the view editor. They are
 * built either in code or from the query parameters of a navigation.
 */
using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Prism.Regions;

namespace Renravel.UI.View.ViewEditorCommon
{
    public class ViewEditorNavigationParameters : RenravelNavigationParameters
    {
        public Identifier ViewId { get; private set; }
        public Identifier LibraryId { get; private set; }
        public string CategoryName { get; set; }

        /// <summary>
        /// With no view id given, the other constructor makes a new GUID identifier.
        /// </summary>
        public ViewEditorNavigationParameters(Identifier libraryId) :
            this(libraryId, null)
        {
        }

        public ViewEditorNavigationParameters(Identifier libraryId, Identifier viewId)
        {
            LibraryId = libraryId;
            ViewId = viewId ?? GuidIdentifier.NewGuid;
        }

        /// <summary>
        /// Reads the values from navigation query strings. An id that is missing or empty is not
        /// parsed, so its property stays null, and no new GUID is made on this path.
        /// </summary>
        public ViewEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) :
            base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            var categoryName = navigationUriQueryParameters.GetValue<string>("CategoryName");
            var viewId = navigationUriQueryParameters.GetValue<string>("ViewId");
            var libraryId = navigationUriQueryParameters.GetValue<string>("LibraryId");

            CategoryName = categoryName;

            if (viewId.IsNotEmpty())
            {
                ViewId = Identifier.Parse(viewId);
            }

            if(libraryId.IsNotEmpty())
            {
                LibraryId = Identifier.Parse(libraryId);
            }
        }
    }
}

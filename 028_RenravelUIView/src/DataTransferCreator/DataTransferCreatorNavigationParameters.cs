/*
 * Builds the navigation parameters for the data transfer creator, either from a Prism navigation
 * query or directly from a library identifier. The query constructor reads the CategoryName and
 * LibraryId strings, and the other constructor sets only the library.
 */
using System;
using Renravel.Common;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;
using Renravel.Common.Identifiers;
using Prism.Regions;

namespace Renravel.UI.View.DataTransferCreator
{
    public class DataTransferCreatorNavigationParameters : RenravelNavigationParameters
    {
        public Identifier LibraryId { get; private set; }
        public string CategoryName { get; set; }

        public DataTransferCreatorNavigationParameters(NavigationParameters navigationUriQueryParameters) : base(navigationUriQueryParameters)
        {
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            var categoryName = navigationUriQueryParameters.GetValue<string>("CategoryName");
            var libraryId = navigationUriQueryParameters.GetValue<string>("LibraryId");
            CategoryName = categoryName;
            // LibraryId is parsed only when the query value is not empty; otherwise it keeps its
            // default.
            if (libraryId.IsNotEmpty())
            {
                LibraryId = Identifier.Parse(libraryId);
            }
        }

        /// <summary>
        /// CategoryName stays unset here, and the base is built without a query.
        /// </summary>
        public DataTransferCreatorNavigationParameters(Identifier libraryId)
        {
            Guard.NullArgument(libraryId, nameof(libraryId));

            LibraryId = libraryId;
        }
    }
}

/*
 * Carries the inputs for creating a service reference: the library Id, a namespace extension and a
 * category name. One constructor reads them from Prism navigation query parameters, parsing the
 * library Id from text. The other takes an already parsed Identifier. Only LibraryId has a private
 * setter. The other two values stay settable after construction.
 */
using System;
using Renravel.Infrastructure.Navigation;
using Renravel.UI.View.EntityEditor;
using Prism.Regions;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;

namespace Renravel.UI.View.ServiceReferenceCreator
{
    public class ServiceReferenceCreatorNavigationParameters : RenravelNavigationParameters
    {
        #region Public -----------------------------------------------------
        public Identifier LibraryId { get; private set; }
        public string NamespaceExtension { get; set; }
        public string CategoryName { get; set; }
        #endregion

        #region Constructor ------------------------------------------------
        public ServiceReferenceCreatorNavigationParameters( NavigationParameters navigationUriQueryParameters ) : base( navigationUriQueryParameters )
        {
            Guard.NullArgument( navigationUriQueryParameters, "navigationUriQueryParameters" );

            // Each key is read separately, so a query with only some of the keys still yields an
            // object with the rest left unset.
            var categoryName = navigationUriQueryParameters.GetValue<string>("CategoryName");
            var namespaceExtension = navigationUriQueryParameters.GetValue<string>("NamespaceExtension");
            var platformId = navigationUriQueryParameters.GetValue<string>( "LibraryId" );

            CategoryName = categoryName;
            NamespaceExtension = namespaceExtension;
            // LibraryId is parsed only when the text is not empty; otherwise it keeps its default
            // value.
            if ( platformId.IsNotEmpty() )
            {
                LibraryId =  Identifier.Parse( platformId );
            }
        }

        /// <summary>
        /// This overload does not pass query parameters to the base class, and it leaves
        /// CategoryName and NamespaceExtension unset for callers to assign.
        /// </summary>
        public ServiceReferenceCreatorNavigationParameters( Identifier libraryId )
        {
            Guard.NullArgument( libraryId, "libraryId" );

            LibraryId = libraryId;
        }
        #endregion
    }
}

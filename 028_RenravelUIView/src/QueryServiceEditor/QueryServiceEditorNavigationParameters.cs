using System;
using Renravel.Common.Identifiers;
using Renravel.Common.Utility;
using Renravel.Infrastructure.Navigation;

using Prism.Regions;

namespace Renravel.UI.View.QueryServiceEditor
{
    /// <summary>
    /// Contains navigation parameters for opening a query service default view in the editor.
    /// </summary>
    /// <seealso cref="Renravel.Infrastructure.Navigation.RenravelNavigationParameters" />
    public class QueryServiceEditorNavigationParameters : RenravelNavigationParameters
    {
        /// <summary>
        /// Gets the library identifier.
        /// </summary>
        /// <value>
        /// The library identifier.
        /// </value>
        public Identifier LibraryId { get; private set; }

        /// <summary>
        /// Gets the model definition identifier.
        /// </summary>
        /// <value>
        /// The model definition identifier.
        /// </value>
        public Identifier QueryServiceId { get; private set; }

        /// <summary>
        /// Gets or sets the name of the category.
        /// </summary>
        /// <value>
        /// The name of the category.
        /// </value>
        public string CategoryName { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceEditorNavigationParameters" /> class.
        /// </summary>
        /// <param name="libraryId">The library identifier.</param>
        public QueryServiceEditorNavigationParameters(Identifier libraryId)
            : this(libraryId, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceEditorNavigationParameters"/> class.
        /// </summary>
        /// <param name="libraryId">The library identifier.</param>
        /// <param name="queryServiceId">The model definition identifier.</param>
        public QueryServiceEditorNavigationParameters(Identifier libraryId, Identifier queryServiceId)
            : base()
        {
            this.LibraryId      = libraryId;           
            // A missing query service id is replaced with a new guid, so the single-argument
            // constructor always ends up with a fresh id for a new service.
            this.QueryServiceId = queryServiceId ?? GuidIdentifier.NewGuid;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryServiceEditorNavigationParameters" /> class.
        /// </summary>
        /// <param name="navigationUriQueryParameters">The navigation parameters.</param>
        public QueryServiceEditorNavigationParameters(NavigationParameters navigationUriQueryParameters)
            : base(navigationUriQueryParameters)
        {
            // The base constructor has already run with this argument before the guard checks it.
            Guard.NullArgument(navigationUriQueryParameters, nameof(navigationUriQueryParameters));

            var libraryId = navigationUriQueryParameters.GetValue<string>(nameof(this.LibraryId));
            // Ids are parsed only when present in the query; missing or empty values leave
            // LibraryId and QueryServiceId null, and no new guid is made on this path.
            if (libraryId.IsNotEmpty())
            {
                this.LibraryId = Identifier.Parse(libraryId);
            }

            var queryServiceId = navigationUriQueryParameters.GetValue<string>(nameof(this.QueryServiceId));
            if (queryServiceId.IsNotEmpty())
            {
                this.QueryServiceId = Identifier.Parse(queryServiceId);
            }

            // CategoryName is copied as it is and may be null.
            this.CategoryName = navigationUriQueryParameters.GetValue<string>(nameof(this.CategoryName));
        }
    }
}

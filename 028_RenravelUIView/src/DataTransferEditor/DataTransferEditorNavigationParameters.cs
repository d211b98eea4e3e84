using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Renravel.Common.Identifiers;
using Renravel.Infrastructure.Navigation;
using Renravel.Common.Utility;
using Prism.Regions;

namespace Renravel.UI.View.DataTransferEditor
{
    /// <summary>
    /// Parameters for navigating to and from the Data Transfer Editor.
    /// </summary>
    public class DataTransferEditorNavigationParameters : RenravelNavigationParameters
    {
        #region Public Properties
        /// <summary>
        /// The Id of the library to use for navigating to the Data Transfer Editor.
        /// </summary>
        public Identifier LibraryId { get; private set; }

        /// <summary>
        /// The Id of the Data Transfer to navigate to.
        /// </summary>
        public Identifier DataTransferId { get; private set; }

        /// <summary>
        /// If this property is not null, then the DataTransferId is based on the specified DataTransferId.
        /// This is true, for example, when another tool needs to jump into the editor for a new Data Transfer that is based on a specific message definition.
        /// </summary>
        public Identifier BasedOnDataTransferId { get; set; }

        /// <summary>
        /// The Id of the tool that originates the navigation (i.e. the tool that has requested the navigation be performed).
        /// </summary>
        public Identifier OriginatorId { get; private set; }

        /// <summary>
        /// The optional name of the category for the Data Transfer.
        /// </summary>
        public string CategoryName { get; set; }
        
        /// <summary>
        /// The optional name of the Data Transfer.
        /// </summary>
        public string DataTransferName { get; set; }
        #endregion Public Properties

        #region Public Methods
        /// <summary>
        /// Constuctor
        /// </summary>
        public DataTransferEditorNavigationParameters(Identifier libraryId, Identifier originatorId) :
            this(libraryId, originatorId, null)
        {
        }

        /// <summary>
        /// Constuctor
        /// </summary>
        public DataTransferEditorNavigationParameters(Identifier libraryId, Identifier originatorId, Identifier dataTransferId)
        {
            LibraryId = libraryId;
            OriginatorId = originatorId;
            // A null id means a new Data Transfer is being created, so a fresh Guid identifier is
            // generated and DataTransferId is never null after this constructor.
            DataTransferId = dataTransferId ?? GuidIdentifier.NewGuid;
        }

        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="navigationUriQueryParameters">The NavigationParameters from a Navigation Uri</param>
        public DataTransferEditorNavigationParameters(NavigationParameters navigationUriQueryParameters) :
            base(navigationUriQueryParameters)
        {   
            Guard.NullArgument(navigationUriQueryParameters, "navigationUriQueryParameters");

            // The key is taken from the property name, so renaming LibraryId changes the query key
            // that other tools must send.
            string libraryId = navigationUriQueryParameters.GetValue<string>(nameof(LibraryId));
            // An absent or empty value leaves LibraryId null; unlike the other constructor, no
            // identifier is generated here.
            if (libraryId.IsNotEmpty())
            {
                this.LibraryId = Identifier.Parse(libraryId);
            }

            string originatorId = navigationUriQueryParameters.GetValue<string>(nameof(OriginatorId));
            if (originatorId.IsNotEmpty())
            {
                this.OriginatorId = Identifier.Parse(originatorId);
            }

            // This key is a literal string rather than a property-name lookup, so it must be kept
            // in step with the DataTransferId property by hand.
            string dataTransferId = navigationUriQueryParameters.GetValue<string>("DataTransferId");
            if (dataTransferId.IsNotEmpty())
            {
                // When the query has no id, DataTransferId stays null rather than receiving a new
                // Guid.
                this.DataTransferId = Identifier.Parse(dataTransferId);
            }

            // Convert.ToString turns a missing entry into an empty string, so the emptiness check
            // below covers both absent and blank values.
            var basedOnDataTransferId = Convert.ToString(navigationUriQueryParameters["BasedOnDataTransferId"]);
            if ( basedOnDataTransferId.IsNotEmpty())
            {
                this.BasedOnDataTransferId = Identifier.Parse(basedOnDataTransferId);
            }

            // Both values are optional and are copied as given; a missing key yields an empty
            // string rather than null.
            this.DataTransferName = Convert.ToString(navigationUriQueryParameters["DataTransferName"]);
            this.CategoryName = Convert.ToString(navigationUriQueryParameters["CategoryName"]);
        }
        #endregion Public Methods
    }
}

using System;
using System.ComponentModel;
using Renravel.Common.Identifiers;

namespace Renravel.Common.Configuration
{
    /// <summary>
    /// Maps a file extension to a MIME type for web configuration, remembering which view element
    /// needs the mapping by both name and identifier.
    /// </summary>
    public class EnvironmentWebConfigMimeMap : ICloneable, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        ///     Gets or sets the file extension.
        /// </summary>
        /// <value>
        ///     The file extension.
        /// </value>
        public string FileExtension { get; set; }

        /// <summary>
        ///     Gets or sets the type of the MIME.
        /// </summary>
        /// <value>
        ///     The type of the MIME.
        /// </value>
        public string MimeType { get; set; }

        /// <summary>
        ///     Gets or sets the name of the used by view element.
        /// </summary>
        /// <value>
        ///     The name of the used by view element.
        /// </value>
        public string UsedByViewElementName { get; set; }

        /// <summary>
        ///     Gets or sets the used by view element identifier.
        /// </summary>
        /// <value>
        ///     The used by view element identifier.
        /// </value>
        public Identifier UsedByViewElementId { get; set; }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnvironmentWebConfigMimeMap" /> class.
        /// </summary>
        /// <param name="fileExtension">The file extension.</param>
        /// <param name="mimeType">Type of the MIME.</param>
        /// <param name="usedByViewElementName">Name of the used by view element.</param>
        /// <param name="usedByViewElementId">The used by view element identifier.</param>
        public EnvironmentWebConfigMimeMap(string fileExtension, string mimeType,
                                           string usedByViewElementName, Identifier usedByViewElementId)
        {
            // The constructor does no validation, so null or empty values are stored as given and
            // callers must check them where that matters.
            FileExtension = fileExtension;
            MimeType = mimeType;
            UsedByViewElementName = usedByViewElementName;
            UsedByViewElementId = usedByViewElementId;
        }

        /// <summary>
        ///     Creates a new object that is a copy of the current instance.
        ///     All event handlers in the clone will be set to null;
        /// </summary>
        /// <returns>
        ///     A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The copy shares the same Identifier reference as the original, so both still point
            // at the same view element.
            EnvironmentWebConfigMimeMap clone = (EnvironmentWebConfigMimeMap) MemberwiseClone();
            // Subscribers of the original are dropped so that edits to the copy stay silent to
            // them.
            clone.PropertyChanged = null;
            return clone;
        }
    }
}

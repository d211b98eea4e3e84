using System;
using Renravel.Common.Configuration;

namespace Renravel.Dal.Interface.DataCarrier.Project
{
    /// <summary>
    /// TFS specific implementation of LocationDco
    /// </summary>
    public class TfsLocationDco : LocationDco
    {
        #region Public Properties

        /// <summary>
        /// Get or sets the server uri.
        /// </summary>
        public Uri ServerUri { get; set; }

        /// <summary>
        /// Get or sets the collection name.
        /// </summary>
        public string CollectionName { get; set; }

        /// <summary>
        /// Get or sets the base server path.
        /// </summary>
        public string BaseServerPath { get; set; }
        #endregion


        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsLocationDco"/> class.
        /// </summary>
        /// <param name="locationType">The type of the location.</param>
        /// <param name="name">The name.</param>
        public TfsLocationDco(LocationType locationType, string name)
            : base(locationType, name, null)
        {
            // Both constructors must call Initialize so BaseServerPath is never null right after
            // construction.
            Initialize();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TfsLocationDco"/> class.
        /// </summary>
        /// <param name="locationType">The type of the location.</param>
        /// <param name="name">The name.</param>
        /// <param name="group">The group.</param>
        public TfsLocationDco(LocationType locationType, string name, string group)
            : base(locationType, name, group)
        {
            // Same initialization as the two-argument constructor; the group is passed to the base
            // here instead of null.
            Initialize();
        }

        #endregion

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Empty rather than null, so code combining paths can append to it without a null
            // check; ServerUri and CollectionName remain null until set.
            BaseServerPath = String.Empty;
        }
    }
}

namespace Renravel.Common
{
    using System;
    using System.Runtime.CompilerServices;
    using Renravel.Common.Configuration;

    /// <summary>
    /// Holds the project location settings.
    /// </summary>
    public class LocationSettings
    {
        /// <summary>
        /// Gets or sets local Project Path from DB.
        /// </summary>
        public string LocalProjectPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Gets the location type of the project.
        /// </summary>
        public LocationType LocationType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets Name of the project.
        /// </summary>
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set;
        }

        /// <summary>
        /// Gets or sets The Server that hosts project.
        /// </summary>
        public Uri ServerUri
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Gets or sets The Collection/Company Name project was created in.
        /// </summary>
        public string CollectionName
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// Gets or sets the base server path.
        /// </summary>
        public string BaseServerPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        /// <summary>
        /// LocalProjectPath, ServerUri and CollectionName are left null until set; only
        /// BaseServerPath starts as empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public LocationSettings(LocationType locationType, string name)
        {
            // LocationType and Name have private setters and are fixed once constructed.
            LocationType = locationType;
            Name = name;
            BaseServerPath = string.Empty;
        }
    }
}

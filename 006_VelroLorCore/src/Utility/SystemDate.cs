namespace VelroLor.Core.Utility
{
    using global::System;

    /// <summary>
    /// Utility to retrieve system dates while allowing system date override via process configuration.
    /// </summary>
    public static class SystemDate
    {
        #region Constants and Fields

        /// <summary>
        /// startingDate holds the unchanging start date in the locale of the system.
        /// </summary>
        private static readonly DateTime startingDate;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes static members of the <see cref="SystemDate"/> class.
        /// </summary>
        static SystemDate()
        {
            // The time is captured once when the type is first used and never changes afterwards.
            // Every property returns this fixed moment, not the current time.
            startingDate = SystemConfiguration.Instance.GetSystemDate();
        }

        /// <summary>
        /// Gets the local date time.
        /// </summary>
        /// <value>
        /// The local date time.
        /// </value>
        public static DateTime LocalDateTime
        {
            get
            {
                // DateTime.Now has a Local Kind, so ToLocalTime leaves the value unchanged.
                return startingDate.ToLocalTime();
            }
        }

        /// <summary>
        /// Gets the UTC date time.
        /// </summary>
        /// <value>
        /// The UTC date time.
        /// </value>
        public static DateTime UtcDateTime
        {
            get
            {
                return startingDate.ToUniversalTime();
            }
        }

        /// <summary>
        /// Gets the date without time.
        /// </summary>
        /// <value>
        /// The date without time.
        /// </value>
        public static DateTime DateWithoutTime
        {
            get
            {
                // The result has an Unspecified Kind and drops the time of day. For example, 14:30
                // on 3 May becomes 00:00 on 3 May.
                return new DateTime(LocalDateTime.Year, LocalDateTime.Month, LocalDateTime.Day);
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// Converts the local to UTC date time.
        /// </summary>
        /// <param name="localDateTime">The local date time.</param>
        /// <returns>
        /// The UTC equivalent of the local DateTime.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">localDateTime</exception>
        public static DateTime ConvertLocalToUtcDateTime(DateTime localDateTime)
        {
            // Milliseconds are dropped and the Kind becomes Unspecified. ToUniversalTime then
            // treats the value as local time, so any input Kind is ignored.
            return new DateTime
                (localDateTime.Year, 
                    localDateTime.Month, 
                    localDateTime.Day, 
                    localDateTime.Hour, 
                    localDateTime.Minute, 
                    localDateTime.Second).ToUniversalTime();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Converts the UTC to local date time.
        /// </summary>
        /// <param name="utcDateTime">The UTC date time.</param>
        /// <returns>
        /// A localized equivalent to the specified UTC DateTime.
        /// </returns>
        public static DateTime ConvertUtcToLocalDateTime(DateTime utcDateTime)
        {
            // A value with an Unspecified Kind is treated as UTC by ToLocalTime.
            return utcDateTime.ToLocalTime();
        }

        #endregion
    }
}

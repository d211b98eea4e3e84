/*
 * Formats dates as year, month and day separated by dashes, using the invariant culture so the
 * text is the same on every machine. A null nullable date becomes an empty string.
 */
namespace Renravel.Common.Extension
{
    using System;
    using System.Globalization;

    public static class DateTimeExtensions
    {
        #region Public Methods

        public static string GetInvariantShortDate(this DateTime? dateTime)
        {
            if (!dateTime.HasValue)
            {
                return string.Empty;
            }

            return GetInvariantShortDate(dateTime.Value);
        }

        public static string GetInvariantShortDate(this DateTime dateTime)
        {
            return dateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        #endregion
    }
}

namespace VelroLor.Core.Utility
{
    using global::System;
    using global::System.Globalization;
    using global::System.Text.RegularExpressions;

    /// <summary>
    /// Contains a utility method used to generate a unique Id.
    /// </summary>
    public static class UniqueIdentifier
    {
        #region Public Methods and Operators

        /// <summary>
        /// Generates the unique identifier.
        /// </summary>
        /// <returns>
        /// A valid, settlement grade block ID.
        /// </returns>
        public static string GenerateUniqueIdentifier()
        {
            // The identifier is 5 random digits, then the ticks with their last three digits
            // removed, then 3 random letters or digits. GenerateInteger drops leading zeros, so
            // the first part can be shorter than 5 characters, and the total length varies.
            return string.Format(
                /*provider: */ CultureInfo.InvariantCulture, 
                /*format: */ "{0}{1}{2}", 
                /*arg0: */ RandomGenerator.GenerateInteger(5), 
                /*arg1: */ Regex.Replace(DateTime.Now.Ticks.ToString(CultureInfo.InvariantCulture), "[0-9][0-9][0-9]$", string.Empty), 
                /*arg2: */ RandomGenerator.GenerateString(3));
        }
        #endregion
    }
}

namespace VelroLor.Core.Utility
{
    using System = global::System;
    using global::System;
    using global::System.Linq;

    /// <summary>
    /// Contains the logic to simply generate random strings.
    /// </summary>
    public class RandomGenerator
    {
        #region Constants and Fields

        /// <summary>
        ///     All of the characters that may be included in a valid Batch Id.
        /// </summary>
        private const string allNumericAndAlphabeticCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

        /// <summary>
        ///     All of the characters that may be included in a valid Batch Id.
        /// </summary>
        private const string allNumericCharacters = "0123456789";

        /// <summary>
        ///     Used for precisely replicating analogous string generation processes.
        /// </summary>
        private static readonly Random randomNumberGenerator = new Random();
        #endregion

        #region Methods

        /// <summary>
        ///     Generates a random string using alphabetic and numeric characters.
        /// </summary>
        /// <param name="length">
        ///     The fully inclusive length for the newly generated string.
        /// </param>
        /// <returns>
        ///     A random string.
        /// </returns>
        public static string GenerateString(int length)
        {
            // Each call builds a new string from characters picked at random from the letters A to
            // Z and digits 0 to 9, so a length of 8 gives eight such characters. A length of zero
            // gives an empty string, and a negative length throws from Enumerable.Repeat.
            return String.Join(
                /*separator: */ String.Empty, 
                RandomGenerator.Repeater(allNumericAndAlphabeticCharacters, length).Select(value => value));
        }

        /// <summary>
        ///     Generates a random number using numeric characters.
        /// </summary>
        /// <param name="length">
        ///     The fully inclusive length for the newly generated string.
        /// </param>
        /// <returns>
        ///     A random number.
        /// </returns>
        public static int GenerateInteger(int length)
        {
            // The digits are parsed back into an int, so leading zeros are lost; "00421" becomes
            // 421. A length of ten or more can overflow Int32, and a length of zero makes
            // Convert.ToInt32 throw on the empty string.
            return Convert.ToInt32(
                String.Join(
                    /*separator: */ String.Empty, 
                    RandomGenerator.Repeater(allNumericCharacters, length).Select(value => value)));
        }

        /// <summary>
        ///     Generates a random string in proportion to a particular character set.
        /// </summary>
        /// <param name="values">
        ///     This is values from which the random string is generated.
        /// </param>
        /// <param name="length">
        ///     The length of characters to take from the character set.
        /// </param>
        /// <returns>
        ///     u random string of length as specified.
        /// </returns>
        private static string Repeater(string values, int length)
        {
            // The character set is repeated length times, and one character is drawn from each
            // copy with the shared Random instance. The characters are then joined into one
            // string.
            return Enumerable.Repeat(values, length).Select(value => value[randomNumberGenerator.Next(value.Length)]).Aggregate(
                string.Empty, 
                (allChars, nextChar) => allChars + nextChar.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }
        #endregion
    }
}

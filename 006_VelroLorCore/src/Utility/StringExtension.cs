namespace VelroLor.Core.Utility
{
    using global::System;
    using global::System.Linq;

    /// <summary>
    ///     This type extends the string types with additional functionality.
    /// </summary>
    public static class StringExtension
    {
        #region LUHN Check - https://codereview.stackexchange.com/questions/116825/getting-an-int-array-of-digits-from-a-credit-card-number

        /// <summary>
        ///     The digit sums of each doubled digit, indexed by the original digit.
        /// </summary>
        private static readonly int[] EvenResults = { 0, 2, 4, 6, 8, 1, 3, 5, 7, 9 };

        /// <summary>
        ///     Source: http://rosettacode.org/wiki/Luhn_test_of_credit_card_numbers#C.23
        ///     Accepts numbers supplied using the string version.
        /// </summary>
        /// <param name="numberToCheck">
        ///     The number used in the check.
        /// </param>
        /// <returns>
        ///     A value indicating whether the check passed.
        /// </returns>
        public static bool PassesLuhnCheck(this string numberToCheck)
        {
            // The digits are reversed so that index 0 is the check digit. Any non-digit character
            // makes int.Parse throw, and an empty string passes, because a sum of 0 is divisible
            // by 10.
            int[] numberAsArray = numberToCheck.Select(value => int.Parse(value.ToString())).ToArray();
            Array.Reverse(numberAsArray);

            return numberAsArray.PassesLuhnCheck();
        }

        /// <summary>
        ///     Source: http://rosettacode.org/wiki/Luhn_test_of_credit_card_numbers#C.23
        ///     Accepts numbers supplied as number arrays.
        /// </summary>
        /// <param name="numberToCheck">
        ///     The number to check using the LUHN algorithm.
        /// </param>
        /// <returns>
        ///     True when number passes check.
        /// </returns>
        private static bool PassesLuhnCheck(this int[] numberToCheck)
        {
            // The check passes when the sum is divisible by 10. For example, "79927398713" sums to
            // 70 and passes.
            return LuhnSum(numberToCheck) % 10 == 0;
        }

        /// <summary>
        ///     Calculates the LUHN sum of a reversed number array.
        /// </summary>
        /// <param name="numberToCheck">
        ///     The number to sum using the LUHN algorithm.
        /// </param>
        /// <returns>
        ///     The LUHN sum.
        /// </returns>
        private static int LuhnSum(int[] numberToCheck)
        {
            // Digits at even positions, counting from the right starting at 0, are added
            // unchanged.
            int sum = numberToCheck.Where((t, i) => i % 2 == 0).Sum();
            for (int i = 1; i < numberToCheck.Length; i += 2)
            {
                // Digits at odd positions are doubled and their digit sum is taken. For example, 7
                // becomes 14, which gives 1+4=5, so EvenResults[7] is 5.
                sum += EvenResults[numberToCheck[i]];
            }

            return sum;
        }
        #endregion

        #region Left and Right

        /// <summary>
        ///     Returns a number of characters returned from the right side of the string.
        /// </summary>
        /// <param name="originalString">
        ///     The string in which the numberOfCharacters are to be found
        /// </param>
        /// <param name="numberOfCharacters">
        ///     The number of characters.
        /// </param>
        /// <returns>
        ///     The number of characters as a string from the original string.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">originalString is null</exception>
        /// <exception cref="System.ArgumentException">numberOfCharacters cannot exceed the length of the original string</exception>
        public static string Right(this string originalString, int numberOfCharacters)
        {
            // A count larger than the length, or a negative count, throws
            // ArgumentOutOfRangeException from Substring. A null string throws
            // NullReferenceException.
            return originalString.Substring(originalString.Length - numberOfCharacters, numberOfCharacters);
        }

        /// <summary>
        ///     Returns a number of characters returned from the left side of the string.
        /// </summary>
        /// <param name="originalString">
        ///     The string in which the numberOfCharacters are to be found
        /// </param>
        /// <param name="numberOfCharacters">
        ///     The number of characters.
        /// </param>
        /// <returns>
        ///     The number of characters as a string from the original string.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">originalString is null</exception>
        /// <exception cref="System.ArgumentException">numberOfCharacters cannot exceed the length of the originalString</exception>
        public static string Left(this string originalString, int numberOfCharacters)
        {
            // Substring throws ArgumentOutOfRangeException when the count exceeds the length or is
            // negative.
            return originalString.Substring(0, numberOfCharacters);
        }
        #endregion

        /// <summary>
        /// Converts a string to an Enum.
        /// </summary>
        /// <typeparam name="TEnum">Any enum type.</typeparam>
        /// <param name="source">The source.</param>
        /// <returns>The enum value.</returns>
        /// <exception cref="System.ArgumentException">Enum values must be supplied</exception>
        public static TEnum ToEnum<TEnum>(this string source)
        {
            // IsDefined is case-sensitive and throws if TEnum is not an enum or if source is null.
            // A numeric string is accepted only if it matches a name, not a value.
            if (Enum.IsDefined(typeof(TEnum), source) == false)
            {
                throw new ArgumentException(string.Format("{0} is not a valid {1}", source, typeof(TEnum).Name));
            }

            TEnum value = default(TEnum);
            value = (TEnum)Enum.Parse(typeof(TEnum), source);
            return value;
        }
    }
}

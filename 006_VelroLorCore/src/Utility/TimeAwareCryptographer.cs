namespace VelroLor.Core.Utility
{
    using global::System;

    /// <summary>
    /// This type is used to mimic time-based encryption systems, such as OTP security tokens.
    /// </summary>
    /// <remarks>
    /// <para>
    /// It is important to note that this type employs the local machine date and time to generate 
    /// and decrypt successfully. This means that if there is a machine clock synchronization lag 
    /// beyond the validity duration, it will not decrypt. 
    /// </para>
    /// <para>
    /// Also, it is important that the source of timestamps incorporated into the encryption process 
    /// be synchronized between all machines using <seealso cref="SystemDate"/>.
    /// </para>
    /// <para>
    /// These restrictions must be considered when applying this type within a company's context. 
    /// </para>
    /// </remarks>
    public class TimeAwareCryptographer : Cryptographer
    {
        #region Public Methods and Operators

        /// <summary>
        /// Encrypts the specified string.
        /// </summary>
        /// <param name="stringBeingEncrypted">The string being encrypted.</param>
        /// <returns>
        /// The encrypted string.
        /// </returns>
        public static string Encrypt(string stringBeingEncrypted)
        {
            // The default validity comes from Constants.DefaultDurationForEncryptionInMinutes.
            return Encrypt(
                /*textBeingEncrypted: */ stringBeingEncrypted, 
                /*validDurationInMinutes: */ Constants.DefaultDurationForEncryptionInMinutes);
        }

        /// <summary>
        /// Encrypts the specified integer.
        /// </summary>
        /// <param name="integerBeingEncrypted">The integer being encrypted.</param>
        /// <returns>
        /// The encrypted string.
        /// </returns>
        public static string Encrypt(int integerBeingEncrypted)
        {
            return Encrypt(
                /*integerBeingEncrypted: */ integerBeingEncrypted, 
                /*validDurationInMinutes: */ Constants.DefaultDurationForEncryptionInMinutes);
        }

        /// <summary>
        /// Encrypts the specified integer being encrypted.
        /// </summary>
        /// <param name="integerBeingEncrypted">The integer being encrypted.</param>
        /// <param name="validDurationInMinutes">The valid duration in minutes.</param>
        /// <returns>
        /// The encrypted string.
        /// </returns>
        public static string Encrypt(int integerBeingEncrypted, int validDurationInMinutes)
        {
            // The integer is turned into text with the current culture, and DecryptInteger parses
            // it back with Convert.ToInt32.
            return Encrypt(
                /*textBeingEncrypted: */ integerBeingEncrypted.ToString(), 
                /*validDurationInMinutes: */ validDurationInMinutes);
        }

        /// <summary>
        /// Encrypts the specified text being encrypted.
        /// </summary>
        /// <param name="textBeingEncrypted">The text being encrypted.</param>
        /// <param name="validDurationInMinutes">The valid duration in minutes.</param>
        /// <returns>
        /// The encrypted string.
        /// </returns>
        public static string Encrypt(string textBeingEncrypted, int validDurationInMinutes)
        {
            // The expiry stamp is the fixed SystemDate moment plus the duration, not the current
            // time plus the duration.
            return Cryptographer.Encrypt(
                /*textBeingEncrypted: */ textBeingEncrypted, 
                /*validityTimeStamp: */ GetValidityTimeStamp(validDurationInMinutes));
        }

        /// <summary>
        /// Decrypts the specified encrypted value.
        /// </summary>
        /// <param name="encryptedValue">The encrypted value.</param>
        /// <returns>
        /// The decrypted string.
        /// </returns>
        /// <exception cref="System.InvalidOperationException">The timeout interval expired.</exception>
        public static string Decrypt(string encryptedValue)
        {
            string decryptedValue = DecryptString(encryptedValue);
            // The last EncryptorReservedCharacterGroupingSize characters hold the compressed
            // expiry stamp; they are cut off the value returned below.
            string timeStampComponentString = decryptedValue.Substring(
                decryptedValue.Length - Constants.EncryptorReservedCharacterGroupingSize);
            DateTime timestampFromEncryption = GetTimeStampFromCompressedValue(timeStampComponentString);
            // Both sides come from SystemDate.LocalDateTime, which is fixed per process. Within
            // one process, a token with a non-negative duration never expires.
            if (SystemDate.LocalDateTime > timestampFromEncryption)
            {
                throw new InvalidOperationException("The timeout interval expired.");
            }

            return decryptedValue.Substring(0, decryptedValue.Length - Constants.EncryptorReservedCharacterGroupingSize);
        }

        /// <summary>
        /// Decrypts the integer.
        /// </summary>
        /// <param name="encryptedInteger">The encrypted integer.</param>
        /// <returns>
        /// An int.
        /// </returns>
        public static int DecryptInteger(string encryptedInteger)
        {
            string decryptedInteger = Decrypt(encryptedInteger);
            return Convert.ToInt32(decryptedInteger);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Decrypts the string.
        /// </summary>
        /// <param name="encryptedString">The encrypted string.</param>
        /// <returns>
        /// The decrypted string.
        /// </returns>
        public static string DecryptString(string encryptedString)
        {
            return SecurexorCryptographer.DecryptToText(encryptedString);
        }

        /// <summary>
        /// Gets the time stamp until which an encryption remains valid.
        /// </summary>
        /// <param name="validDurationInMinutes">The valid duration in minutes.</param>
        /// <returns>
        /// The validity time stamp.
        /// </returns>
        private static DateTime GetValidityTimeStamp(int validDurationInMinutes)
        {
            // A negative duration gives a stamp that is already in the past.
            return SystemDate.LocalDateTime.AddMinutes(validDurationInMinutes);
        }
        #endregion
    }
}

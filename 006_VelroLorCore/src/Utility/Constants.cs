namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Values shared by the cryptographers.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// How long a time-aware encryption stays valid when no duration is given.
        /// </summary>
        public const int DefaultDurationForEncryptionInMinutes = 20;

        /// <summary>
        /// Number of characters at the end of a decrypted value that hold the compressed validity stamp.
        /// </summary>
        public const int EncryptorReservedCharacterGroupingSize = 16;
    }
}

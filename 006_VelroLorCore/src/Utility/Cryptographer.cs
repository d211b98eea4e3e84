/*
 * Offers plain encryption through SecurexorCryptographer, and a time-aware form that appends a
 * fixed-width hex tick stamp for derived classes to read back.
 */
using System;
using System.Globalization;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// Encrypts values, optionally followed by a compressed validity stamp of
    /// <see cref="Constants.EncryptorReservedCharacterGroupingSize"/> characters (see <see cref="TimeAwareCryptographer"/>).
    /// </summary>
    public class Cryptographer
    {
        public static string EncryptValue(string value)
        {
            return SecurexorCryptographer.Encrypt(value);
        }

        public static string DecryptValue(string value)
        {
            return SecurexorCryptographer.DecryptToText(value);
        }

        public static string Encrypt(string textBeingEncrypted, DateTime validityTimeStamp)
        {
            // X16 writes the ticks as exactly 16 uppercase hex digits, filling the reserved size;
            // e.g. ticks 255 become 00000000000000FF.
            return SecurexorCryptographer.Encrypt(textBeingEncrypted + validityTimeStamp.Ticks.ToString("X16", CultureInfo.InvariantCulture));
        }

        protected static DateTime GetTimeStampFromCompressedValue(string compressedTimeStamp)
        {
            // Reverses the stamp; AllowHexSpecifier takes bare hex digits, and non-hex text throws
            // FormatException.
            return new DateTime(long.Parse(compressedTimeStamp, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
        }
    }
}

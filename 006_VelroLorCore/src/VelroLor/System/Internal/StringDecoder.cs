/*
 * Converts Base64 text to a string by reading its bytes as UTF-16 little-endian.
 */
using System;
using System.Text;

namespace VelroLor.System.Internal
{
    internal partial class StringDecoder
    {
        internal static string DecodeBase64Unicode(string encoded)
        {
            // Malformed Base64 throws FormatException here, before any text decoding.
            byte[] data = Convert.FromBase64String(encoded);
            return Encoding.Unicode.GetString(data, 0, data.Length);
        }
    }

}

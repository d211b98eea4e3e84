using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace VelroLor.Grammar.Common.Extensions
{
    /// <summary>
    /// Provides extension methods for string
    /// </summary>
    public static class StringExtension
    {
        /// <summary>
        /// Converts a string to its camel case equivalent
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted value</returns>
        public static string ToCamelCase(this string value) => value.IsEmpty() ? string.Empty : $"{char.ToLower(value[0])}{value.Substring(1)}";

        /// <summary>
        /// Converts a string to its pascal case equivalent
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The converted value</returns>
        public static string ToPascalCase(this string value) => value.IsEmpty() ? string.Empty : $"{char.ToUpper(value[0])}{value.Substring(1)}";

        /// <summary>
        /// Converts the the passed in name to it's process specific name
        /// </summary>
        /// <param name="value">The name to convert</param>
        /// <returns>The process specific name</returns>
        public static string GetProcessSpecificName(this string value) => $"{value}Process";

        /// <summary>
        /// Checks if the string is empty
        /// </summary>
        /// <param name="value">The string to check</param>
        /// <returns>True if empty, else false</returns>
        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// Checks if the string is not empty
        /// </summary>
        /// <param name="value">The string to check</param>
        /// <returns>True if not empty, else false</returns>
        public static bool IsNotEmpty(this string value) => !string.IsNullOrEmpty(value);

        /// <summary>
        /// Removes double quotes from a string
        /// </summary>
        /// <param name="value">The string to remove double quotes from</param>
        /// <returns>The string without double quotes</returns>
        public static string RemoveQuotes(this string value) => value.StartsWith("\"") && value.EndsWith("\"") ? value.Substring(1, value.Length - 2) : value;

        /// <summary>
        /// Removes single quotes from a string
        /// </summary>
        /// <param name="value">The string to remove single quotes from</param>
        /// <returns>The string without single quotes</returns>
        public static string RemoveSingleQuotes(this string value) => value.Remove("'");

        /// <summary>
        /// Removes the valueToRemove from the string
        /// </summary>
        /// <param name="value">The string to remove valueToRemove from</param>
        /// <param name="valueToRemove">The value to remove</param>
        /// <returns>The string without valueToRemove</returns>
        public static string Remove(this string value, string valueToRemove) => value.Replace(valueToRemove, string.Empty);

        /// <summary>
        /// Methods to get the numeric hash of a string
        /// </summary>
        /// <param name="hashTarget">The string to hash</param>
        /// <returns>The string's numeric hashed value</returns>
        public static int GetNumericHash(this string hashTarget)
        {
            // This hash mixes each byte with shift-add-xor steps and finishes with an avalanche;
            // uint arithmetic wraps silently on overflow.
            uint hash = 0;

            // Encoding.Unicode gives two bytes per UTF-16 char, so "A" feeds the bytes 0x41 and
            // 0x00.
            foreach (byte b in Encoding.Unicode.GetBytes(hashTarget))
            {
                hash += b;
                hash += hash << 10;
                hash ^= hash >> 6;
            }

            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;

            // Taking the value modulo 10000 always gives a result from 0 to 9999, so the cast to
            // int is never negative; different strings can share a result.
            return (int)(hash % 10000);
        }

        /// <summary>
        /// Gets the MD5 hash for a given value
        /// </summary>
        /// <param name="originalString">The string to hash</param>
        /// <returns>The MD5 hashed value as a string</returns>
        public static string GetMd5Hash(this string originalString)
        {
            var md5 = MD5.Create();
            // Encoding.Default depends on the platform, so for non-ASCII input the hash can differ
            // from machine to machine.
            var hashBytes = md5.ComputeHash(Encoding.Default.GetBytes(originalString));
            var builder = new StringBuilder();

            for (int i = 0; i < hashBytes.Length; i++)
            {
                // The "x2" format gives two lowercase hex digits per byte, so the 16-byte MD5 hash
                // always becomes 32 characters.
                builder.Append(hashBytes[i].ToString("x2"));
            }

            return builder.ToString();
        }
    }
}

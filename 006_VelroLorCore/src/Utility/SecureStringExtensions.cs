namespace VelroLor.Core.Utility
{
    using global::System;
    using global::System.Runtime.InteropServices;
    using global::System.Security;

    /// <summary>
    ///     Contains methods that perform dealings with conversions and other tasks involving <see cref="SecureString" />
    ///     instances.
    /// </summary>
    public static class SecureStringExtensions
    {
        #region Methods

        /// <summary>
        ///     Converts an instance of <see cref="SecureString" /> to the unsecure representation.
        /// </summary>
        /// <param name="secureString">
        ///     The secure String.
        /// </param>
        /// <returns>
        ///     The unsecure string.
        /// </returns>
        public static string ConvertToUnsecureString(this SecureString secureString)
        {
            if (secureString == null)
            {
                // This rejects null up front, so Marshal is never called without a SecureString.
                throw new ArgumentNullException("secureString");
            }

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // The assignment happens inside try, so the finally block frees the buffer even if
                // PtrToStringUni throws.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(secureString);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                // The unmanaged copy is zeroed before it is freed. The returned managed string is
                // unaffected and still holds the plain text.
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        ///     Converts an instance of <see cref="string" /> to the secure <see cref="SecureString" /> representation.
        /// </summary>
        /// <param name="stringToSecure">
        ///     The unsecure string.
        /// </param>
        /// <returns>
        ///     The secure string.
        /// </returns>
        public static SecureString ConvertToSecureString(this string stringToSecure)
        {
            if (stringToSecure == null)
            {
                throw new ArgumentNullException("stringToSecure");
            }

            var secureString = new SecureString();
            foreach (char c in stringToSecure)
            {
                // Characters are appended one at a time, so an empty input gives an empty
                // SecureString.
                secureString.AppendChar(c);
            }

            // Making the string read-only stops callers from appending to it or clearing it later.
            secureString.MakeReadOnly();
            return secureString;
        }
        #endregion
    }
}

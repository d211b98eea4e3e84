using System;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;

namespace EvneVex.Utility
{
    /// <summary>
    /// General utilities related to cryptographic keys.
    /// </summary>
    public static class KeyUtilities
    {
        /// <summary>
        /// Gets a token string from a public key file.
        /// </summary>
        /// <param name="keyFilePath">Path of public key file.</param>
        /// <returns>Token string from the public key file or null if the file path is not specified or the file is missing.</returns>
        public static string CreateTokenStringFromPublicKeyFile(string keyFilePath)
        {
            if (keyFilePath == null)
            {
                throw new ArgumentNullException(nameof(keyFilePath));
            }

            if (keyFilePath.Length == 0)
            {
                throw new ArgumentException("Path is empty", nameof(keyFilePath));
            }

            byte[] token = CreateTokenFromPublicKeyFile(keyFilePath);
            // Only an 8-byte token is formatted; a missing file or any other length returns null.
            // Uppercasing uses the invariant culture, so the text does not depend on the current
            // locale.
            return token != null && token.Length == 8 ?
                   StringUtilities.FormatByteArrayAsText(token).ToUpper(CultureInfo.InvariantCulture) :
                   null;
        }

        /// <summary>
        /// Gets a token string from a private key file.
        /// </summary>
        /// <param name="keyFilePath">Path of private key file.</param>
        /// <returns>Token string from the private key file or null if the file path is not specified or the file is missing.</returns>
        public static string CreateTokenStringFromPrivateKeyFile(string keyFilePath)
        {
            if (keyFilePath == null)
            {
                throw new ArgumentNullException(nameof(keyFilePath));
            }

            if (keyFilePath.Length == 0)
            {
                throw new ArgumentException("Path is empty", nameof(keyFilePath));
            }

            byte[] token = CreateTokenFromPrivateKeyFile(keyFilePath);
            // Same rules as the public-key form: only an 8-byte token is formatted, and everything
            // else gives null.
            return token != null && token.Length == 8 ?
                   StringUtilities.FormatByteArrayAsText(token).ToUpper(CultureInfo.InvariantCulture) :
                   null;
        }

        /// <summary>
        /// Gets a token from a public key file.
        /// </summary>
        /// <param name="keyFilePath">Path of public key file.</param>
        /// <returns>Token from the public key file or null if the file path is not specified or the file is missing.</returns>
        public static byte[] CreateTokenFromPublicKeyFile(string keyFilePath)
        {
            if (keyFilePath == null)
            {
                throw new ArgumentNullException(nameof(keyFilePath));
            }

            if (keyFilePath.Length == 0)
            {
                throw new ArgumentException("Path is empty", nameof(keyFilePath));
            }

            // Find the public key file.
            if (File.Exists(keyFilePath))
            {
                // Read public key from file.
                return CreateTokenFromPublicKey(File.ReadAllBytes(keyFilePath));
            }

            // A missing file returns null rather than throwing. A file that exists but cannot be
            // read still throws from File.ReadAllBytes.
            return null;
        }

        /// <summary>
        /// Gets a token from a private key file.
        /// </summary>
        /// <param name="keyFilePath">Path of private key file.</param>
        /// <returns>Token from the private key file or null if the file path is not specified or the file is missing.</returns>
        public static byte[] CreateTokenFromPrivateKeyFile(string keyFilePath)
        {
            if (keyFilePath == null)
            {
                throw new ArgumentNullException(nameof(keyFilePath));
            }

            if (keyFilePath.Length == 0)
            {
                throw new ArgumentException("Path is empty", nameof(keyFilePath));
            }

            // Find the private key file.
            if (File.Exists(keyFilePath))
            {
                // Read private key from file.
                return CreateTokenFromPrivateKey(File.ReadAllBytes(keyFilePath));
            }

            // A missing file returns null. The private key bytes are passed on without being kept
            // or written anywhere here.
            return null;
        }

        /// <summary>
        /// Gets a token from a public key.
        /// </summary>
        /// <param name="publicKey">Public key.</param>
        /// <returns>Token from the public key.</returns>
        public static byte[] CreateTokenFromPublicKey(byte[] publicKey)
        {
            if (publicKey == null)
            {
                throw new ArgumentNullException(nameof(publicKey));
            }

            IntPtr ppbStrongNameToken = IntPtr.Zero;
            int pcbStrongNameToken = 0;
            // The native call allocates the token buffer itself, so it must be freed with
            // StrongNameFreeBuffer.
            bool result = NativeMethods.StrongNameTokenFromPublicKey(publicKey, publicKey.Length, out ppbStrongNameToken, out pcbStrongNameToken);
            // The try begins only after the call, so the finally frees the buffer on every path,
            // including the throws below.
            try
            {
                // A false result carries no error detail, so the exception has no message or
                // HRESULT.
                if (!result || ppbStrongNameToken == IntPtr.Zero)
                {
                    throw new InvalidOperationException();
                }

                if (pcbStrongNameToken <= 0 || pcbStrongNameToken > int.MaxValue)
                {
                    throw new InvalidOperationException();
                }

                // The token is copied into managed memory before the finally frees the native
                // buffer, so the returned array stays valid.
                byte[] token = new byte[pcbStrongNameToken];
                Marshal.Copy(ppbStrongNameToken, token, 0, pcbStrongNameToken);

                return token;
            }
            finally
            {
                // clean up since StrongNameTokenFromPublicKey() allocated memory for us.
                if (ppbStrongNameToken != IntPtr.Zero)
                {
                    NativeMethods.StrongNameFreeBuffer(ppbStrongNameToken);
                }
            }
        }

        /// <summary>
        /// Gets a token from a private key.
        /// </summary>
        /// <param name="privateKey">Private key.</param>
        /// <returns>Token from the private key.</returns>
        public static byte[] CreateTokenFromPrivateKey(byte[] privateKey)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }

            IntPtr publicKeyBlob = IntPtr.Zero;
            int cbPublicKeyBlob = 0;
            // A null szKeyContainer makes the API read the key pair from the blob instead of from
            // a named key container.
            bool result = NativeMethods.StrongNameGetPublicKey(null, privateKey, privateKey.Length, out publicKeyBlob, out cbPublicKeyBlob);
            try
            {
                if (!result || publicKeyBlob == IntPtr.Zero)
                {
                    throw new InvalidOperationException();
                }

                if (cbPublicKeyBlob <= 0 || cbPublicKeyBlob > int.MaxValue)
                {
                    throw new InvalidOperationException();
                }

                // The public key is copied into a managed array before the blob is freed. The
                // token is then computed from this copy, not from the private key.
                byte[] publicKey = new byte[cbPublicKeyBlob];
                Marshal.Copy(publicKeyBlob, publicKey, 0, cbPublicKeyBlob);

                return CreateTokenFromPublicKey(publicKey);
            }
            finally
            {
                // clean up since StrongNameGetPublicKey() allocated memory for us.
                if (publicKeyBlob != IntPtr.Zero)
                {
                    NativeMethods.StrongNameFreeBuffer(publicKeyBlob);
                }
            }
        }

        /// <summary>
        /// Strong-name functions exported by mscoree.dll. Each returns false on failure and
        /// allocates its output buffer natively.
        /// </summary>
        internal static class NativeMethods
        {
            /// <summary>
            /// The native byte count is an unsigned 32-bit value, marshalled here into an int.
            /// </summary>
            [DllImport("mscoree.dll")]
            internal static extern bool StrongNameTokenFromPublicKey([In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pbPublicKeyBlob, int cbPublicKeyBlob, out IntPtr ppbStrongNameToken, [MarshalAs(UnmanagedType.U4)] out int pcbStrongNameToken);

            [DllImport("mscoree.dll", CharSet = CharSet.Unicode)]
            internal static extern bool StrongNameGetPublicKey([MarshalAs(UnmanagedType.LPWStr)] string szKeyContainer, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] byte[] pbKeyBlob, int cbKeyBlob, out IntPtr pbPublicKeyBlob, [MarshalAs(UnmanagedType.U4)] out int cbPublicKeyBlob);

            [DllImport("mscoree.dll")]
            internal static extern void StrongNameFreeBuffer(IntPtr pbMemory);
        }
    }
}

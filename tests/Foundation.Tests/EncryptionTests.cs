/*
 * Exercises the string cipher helper in three ways. Encrypting the same text twice gives different
 * output that still decrypts. Text not in the cipher's format passes through Decrypt unchanged,
 * and a ciphertext with one flipped byte raises a CryptographicException.
 */
using System;
using System.Security.Cryptography;
using Renravel.Common.Encryption;
using Xunit;

namespace Foundation.Tests
{
    public class EncryptionTests
    {
        [Fact]
        public void SecretRoundTripsThroughTheHeaderedCipher()
        {
            var secret = EncryptionUtil.Encrypt("p@ssw0rd", "key");

            // Two encryptions of the same input must differ, yet both must decrypt, so per-call
            // random data is part of each output.
            Assert.NotEqual(secret, EncryptionUtil.Encrypt("p@ssw0rd", "key"));
            Assert.Equal("p@ssw0rd", EncryptionUtil.Decrypt(secret, "key"));
        }

        [Fact]
        public void PlainInputComesBackAsItIs()
        {
            Assert.Equal("not base64!", EncryptionUtil.Decrypt("not base64!", "key"));
            // Valid Base64 without the cipher's header is returned as its decoded text rather than
            // rejected.
            Assert.Equal("Plain text", EncryptionUtil.Decrypt(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("Plain text")), "key"));
        }

        [Fact]
        public void TamperedSecretIsRefused()
        {
            var bytes = Convert.FromBase64String(EncryptionUtil.Encrypt("p@ssw0rd", "key"));
            bytes[24] ^= 0x28; // the IV's last byte (after the 9-byte signature): turns the last padding byte 8 into 32

            Assert.Throws<CryptographicException>(() => EncryptionUtil.Decrypt(Convert.ToBase64String(bytes), "key"));
        }
    }
}

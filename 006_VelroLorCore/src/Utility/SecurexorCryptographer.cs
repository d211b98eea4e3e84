/*
 * Encryption and decryption share one Xor routine, since XORing twice with the same key stream
 * restores the input; decrypting therefore needs the ALDENORSystem.Value that was set at
 * encryption time, or it returns other bytes without an error.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace VelroLor.Core.Utility
{
    /// <summary>
    /// XOR stream encryption: the contents are combined with a SHA-256 key stream drawn from a random salt and the
    /// system's identity value (<see cref="ALDENORSystem.Value"/>); the result is Base64 text of salt and cipher.
    /// </summary>
    public static class SecurexorCryptographer
    {
        /// <summary>
        /// Bytes of salt at the head of each output; 5 content bytes give 21 bytes, or 28 Base64
        /// characters.
        /// </summary>
        private const int SaltSize = 16;

        public static string Encrypt(byte[] contents)
        {
            var salt = new byte[SaltSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
            }

            var result = new byte[SaltSize + contents.Length];
            Buffer.BlockCopy(salt, 0, result, 0, SaltSize);
            // The salt stays unencrypted in front so that decryption can rebuild the same stream.
            Buffer.BlockCopy(Xor(salt, contents, 0), 0, result, SaltSize, contents.Length);
            return Convert.ToBase64String(result);
        }

        public static string Encrypt(string text)
        {
            return Encrypt(Encoding.UTF8.GetBytes(text));
        }

        public static byte[] DecryptToByteArray(string encryptedText)
        {
            var encrypted = Convert.FromBase64String(encryptedText);
            // Exactly 16 bytes is a valid, empty payload; fewer cannot hold the salt.
            if (encrypted.Length < SaltSize)
            {
                throw new FormatException("The encrypted text is too short.");
            }

            var salt = new byte[SaltSize];
            Buffer.BlockCopy(encrypted, 0, salt, 0, SaltSize);
            // Offset SaltSize skips the stored salt, leaving only cipher bytes to XOR.
            return Xor(salt, encrypted, SaltSize);
        }

        public static string DecryptToText(string encryptedText)
        {
            return Encoding.UTF8.GetString(DecryptToByteArray(encryptedText));
        }

        private static byte[] Xor(byte[] salt, byte[] data, int offset)
        {
            var key = Encoding.UTF8.GetBytes(ALDENORSystem.Value ?? string.Empty);
            // Seed layout: salt, then key bytes, then a 4-byte block counter written for each
            // block.
            var seed = new byte[SaltSize + key.Length + sizeof(int)];
            Buffer.BlockCopy(salt, 0, seed, 0, SaltSize);
            Buffer.BlockCopy(key, 0, seed, SaltSize, key.Length);
            var result = new byte[data.Length - offset];
            using (var sha = SHA256.Create())
            {
                byte[] block = null;
                for (var i = 0; i < result.Length; i++)
                {
                    // Each SHA-256 hash gives 32 stream bytes, so a new block is hashed every 32
                    // bytes; e.g. byte 40 uses block 1, index 8.
                    if (i % 32 == 0)
                    {
                        Buffer.BlockCopy(BitConverter.GetBytes(i / 32), 0, seed, SaltSize + key.Length, sizeof(int));
                        block = sha.ComputeHash(seed);
                    }

                    result[i] = (byte)(data[offset + i] ^ block[i % 32]);
                }
            }

            return result;
        }
    }
}

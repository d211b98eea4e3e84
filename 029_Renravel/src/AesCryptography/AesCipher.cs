using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace AesCryptography
{
  /// <summary>
  ///   Password based AES encryption and decryption of streams.
  /// </summary>
  internal class AesCipher : IDisposable
  {
    private readonly SymmetricAlgorithm algorithm;
    private readonly string password;
    /// <summary>
    /// Nine-byte marker that starts every header; CreateDecryptingStream compares the first bytes
    /// of the source against it, so changing it makes existing packages unreadable.
    /// </summary>
    private readonly byte[] signature = new byte[] {0, 3, 14, 15, 9, 2, 6, 53, 59};

    private ICryptoTransform decryptor;

    private ICryptoTransform encryptor;

    /// <summary>
    /// Created on first use and then reused for the life of this instance.
    /// </summary>
    private ICryptoTransform Decryptor => decryptor ?? (decryptor = algorithm.CreateDecryptor());

    private ICryptoTransform Encryptor => encryptor ?? (encryptor = algorithm.CreateEncryptor());

    /// <param name="password">The password for the secured raw data</param>
    public AesCipher(string password)
    {
      if (string.IsNullOrEmpty(password))
      {
        throw new ArgumentException("Password must be specified", nameof(password));
      }

      // A 128-bit key matches the 16 bytes taken from GetBytes(16) when deriving keys.
      algorithm = new AesCryptoServiceProvider {KeySize = 128};
      this.password = password;
    }

    public void Dispose()
    {
      encryptor?.Dispose();
      decryptor?.Dispose();
      algorithm.Dispose();
    }


    /// <summary>
    ///   Creates an encrypting stream and the header to prepend to the resulting package.
    /// </summary>
    /// <param name="source"> Raw source stream to be encrypted.</param>
    /// <param name="header"> Prepended header data, will contain the signature, IV and salt.</param>
    /// <returns> The encrypted output stream.</returns>
    public CryptoStream EncryptStream(Stream source, out byte[] header)
    {
      algorithm.GenerateIV();
      // IV and Key must both be set before Encryptor is first read, so the transform it creates
      // uses them.
      algorithm.Key = DeriveNewKey(out var salt);
      
      // Header layout is 9 signature bytes, then 16 IV bytes, then 1024 salt bytes, 1049 bytes in
      // all.
      header = signature.Concat(algorithm.IV).Concat(salt).ToArray();

      // The returned stream yields only ciphertext when read; the caller must write the header
      // before it.
      return new CryptoStream(source, Encryptor, CryptoStreamMode.Read);
    }


    /// <summary>
    ///   Reads the header from the source and creates a decrypting stream.
    /// </summary>
    /// <returns> The decrypted output stream, or null when the signature does not match.</returns>
    public CryptoStream CreateDecryptingStream(Stream source)
    {
      var bitsCrossing = new byte[signature.Length];
      ReadFully(source, bitsCrossing);

      // On a mismatch, up to 9 bytes of the source have already been consumed.
      if (!bitsCrossing.SequenceEqual(signature))
      {
        return null;
      }

      // 16 bytes is the AES block size, the length of the IV written by EncryptStream.
      var iVector = new byte[16];
      ReadFully(source, iVector);
      algorithm.IV = iVector;

      // Must equal the salt size passed in DeriveNewKey.
      var salt = new byte[1024];
      ReadFully(source, salt);
      algorithm.Key = DeriveKey(salt);

      return new CryptoStream(source, Decryptor, CryptoStreamMode.Read);
    }

    private byte[] DeriveNewKey(out byte[] salt)
    {
      // Here 1024 is the salt size in bytes, not an iteration count; both derivations use the
      // default iteration count.
      var deriveBytes = new Rfc2898DeriveBytes(password, 1024);
      salt = deriveBytes.Salt;

      return deriveBytes.GetBytes(16);
    }

    private byte[] DeriveKey(byte[] salt)
    {
      return new Rfc2898DeriveBytes(password, salt).GetBytes(16);
    }

    /// <summary>
    /// Stops at end of stream without raising an error; on short input the rest of the buffer stays
    /// zero.
    /// </summary>
    private static void ReadFully(Stream source, byte[] buffer)
    {
      var offset = 0;
      while (offset < buffer.Length)
      {
        var read = source.Read(buffer, offset, buffer.Length - offset);
        if (read == 0)
        {
          break;
        }

        offset += read;
      }
    }
  }
}

/*
 * Converts strings to and from password-encrypted Base64 text. It encodes strings as UTF-8 bytes
 * and streams them through the encrypting or decrypting stream types.
 */
using System.IO;
using System.Text;
using Renravel.Common.Utility;
using DecryptionStreams;
using EncryptedStreams;

namespace Renravel.Common.Encryption
{
  public static class EncryptionUtil
  {
    public static string Encrypt(string content, string password)
    {
      using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
      {
        using (var encryptor = new EncryptedReadStream(password, stream))
        {
          using (var resultStream = new MemoryStream())
          {
            encryptor.CopyTo(resultStream);
            return System.Convert.ToBase64String(resultStream.ToArray());
          }
        }
      }
    }

    public static string Decrypt(string secretText, string password)
    {
      if (!secretText.TryConvertFromBase64String(out byte[] encriptedBytes))
      {
        // Input that is not valid Base64 is returned as is, treated as never encrypted.
        return secretText;
      }

      using (var stream = new MemoryStream(encriptedBytes))
      {
        // If the decoded bytes lack the signature, DecryptingStream passes them through. Plain
        // Base64 text then comes back as its decoded bytes read as UTF-8.
        using (var decryptor = new DecryptingStream(password, stream))
        {
          using (var resultStream = new MemoryStream())
          {
            decryptor.CopyTo(resultStream);
            var bytes = resultStream.ToArray();
            return Encoding.UTF8.GetString(bytes);
          }
        }
      }
    }
  }
}

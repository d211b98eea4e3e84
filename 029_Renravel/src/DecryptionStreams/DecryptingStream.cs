/*
 * Wraps a password-protected source stream and exposes its decrypted bytes through the Stream API.
 * The constructor has AesCipher read the header and build the decrypting stream. When the
 * signature does not match, the raw source is copied into memory instead, so unsigned input reads
 * back unchanged. Every Stream member forwards to that inner stream.
 */
using System.IO;

namespace DecryptionStreams
{
  /// <summary>
  /// Stream exposing the decrypted content of a password protected source stream.
  /// </summary>
  internal class DecryptingStream : Stream
  {
    /// <summary>Stream providing the decrypted content.</summary>
    private readonly Stream decryptedStream;
    private readonly AesCryptography.AesCipher cipher;
    private readonly Stream sourceStream;

    public override bool CanRead => decryptedStream.CanRead;
    public override bool CanSeek => decryptedStream.CanSeek;
    public override bool CanWrite => decryptedStream.CanWrite;
    public override long Length => decryptedStream.Length;

    public override long Position
    {
      get { return decryptedStream.Position; }
      set { decryptedStream.Position = value; }
    }

    /// <param name="password">Password to decrypt the content.</param>
    /// <param name="source">Secured source stream.</param>
    public DecryptingStream(string password, Stream source)
    {
      sourceStream = source;
      cipher = new AesCryptography.AesCipher(password);
      // Reads the signature bytes from the source. On a match it also reads the IV and salt,
      // leaving the source positioned at the ciphertext.
      decryptedStream = cipher.CreateDecryptingStream(source);

      if (decryptedStream == null)
      {
        decryptedStream = new MemoryStream();
        // The rewind is needed because the signature check has already consumed bytes. This path
        // therefore requires a seekable source.
        source.Position = 0;
        source.CopyTo(decryptedStream);
        decryptedStream.Position = 0;
      }
    }

    #region  Stream members

    public override void Flush()
    {
      decryptedStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return decryptedStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
      decryptedStream.SetLength(value);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      return decryptedStream.Read(buffer, offset, count);
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      decryptedStream.Write(buffer, offset, count);
    }

    /// <summary>
    /// The source stream and cipher are owned here and disposed along with the inner stream.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      decryptedStream.Dispose();

      sourceStream.Dispose();
      cipher.Dispose();
    }

    #endregion
  }
}

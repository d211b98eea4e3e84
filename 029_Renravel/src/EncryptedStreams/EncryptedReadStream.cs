/*
 * Gives a read view of another stream that runs through an AES cipher built from a password. Read
 * first returns the prefix bytes that the cipher's EncryptStream call hands back, then bytes from
 * the CryptoStream it returned. Every other Stream member is forwarded to that CryptoStream.
 * Disposing releases the CryptoStream, the wrapped stream and the cipher, so callers give up the
 * stream they pass in.
 */
namespace EncryptedStreams
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;

    internal class EncryptedReadStream : Stream
    {
        #region Private Data Members

        private readonly CryptoStream cryptoStream;

        private readonly AesCryptography.AesCipher cipher;

        /// <summary>
        /// Bytes returned by EncryptStream together with the CryptoStream. They are emitted ahead
        /// of any CryptoStream output.
        /// </summary>
        private readonly byte[] prefixBytes;

        private readonly Stream innerStream;

        /// <summary>
        /// Count of prefix bytes already copied out. Once it reaches prefixBytes.Length, Read goes
        /// straight to the CryptoStream.
        /// </summary>
        private int prefixPosition;

        #endregion

        #region Public Properties

        public override bool CanRead => this.cryptoStream.CanRead;

        public override bool CanSeek => this.cryptoStream.CanSeek;

        public override bool CanWrite => this.cryptoStream.CanWrite;

        public override long Length => this.cryptoStream.Length;

        public override long Position
        {
            get => this.cryptoStream.Position;

            set => this.cryptoStream.Position = value;
        }

        #endregion

        #region Constructors

        public EncryptedReadStream(string password, Stream stream)
        {
            this.innerStream = stream;
            this.cipher = new AesCryptography.AesCipher(password);
            this.cryptoStream = this.cipher.EncryptStream(stream, out this.prefixBytes);
        }

        #endregion

        #region Protected Methods

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            this.cryptoStream.Dispose();
            this.innerStream.Dispose();
            this.cipher.Dispose();
        }

        #endregion

        #region Public Methods

        public override void Flush()
        {
            this.cryptoStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.cryptoStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            this.cryptoStream.SetLength(value);
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.prefixPosition < this.prefixBytes.Length)
            {
                var prefixChunk = this.prefixBytes.Skip(this.prefixPosition).Take(count).ToArray();

                prefixChunk.CopyTo(buffer, offset);
                this.prefixPosition += prefixChunk.Length;

                // If the request is longer than the remaining prefix, the rest is filled from the
                // CryptoStream just past the copied prefix, and both counts are summed. For
                // example, with a 16-byte prefix, 10 bytes already read and a count of 10, 6
                // prefix bytes are copied and up to 4 more come from the CryptoStream.
                return count - prefixChunk.Length > 0 ? this.cryptoStream.Read(buffer, offset + prefixChunk.Length, count - prefixChunk.Length) + prefixChunk.Length : prefixChunk.Length;
            }

            return this.cryptoStream.Read(buffer, offset, count);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.cryptoStream.Write(buffer, offset, count);
        }

        #endregion
    }
}

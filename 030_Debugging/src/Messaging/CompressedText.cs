/*
 * Frames a string on a stream as a 4-byte length, a one-byte flag and the payload. The payload is
 * UTF-8, and Deflate-compressed UTF-8 for text over 1024 characters. Write builds the whole frame
 * in memory and writes it in one call. Read takes the header and payload under the same static
 * lock and decodes after releasing it. Because the lock is shared by every instance, reads and
 * writes through this class do not overlap.
 */
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
namespace Messaging
{
	internal class CompressedText
	{
		enum TextStorageFlags : byte
		{
			NoCompression = 0,
			Deflate = 1
		};
		private static readonly object m_CriticalSection = new object();
		private readonly string m_Buffer;
		public string GetContent()
		{
			return m_Buffer;
		}
		public CompressedText(string buffer)
		{
			m_Buffer = buffer;
		}
		public static CompressedText Read(Stream stream)
		{
			var reader = new BinaryReader(stream);
			TextStorageFlags version;
			byte[] buffer;
			lock (m_CriticalSection)
			{
				var length = reader.ReadInt32();
				version = (TextStorageFlags)reader.ReadByte();
				buffer = ReadFrame(reader, length);
			}
			return new CompressedText(Decode(buffer, version));
		}
		private static byte[] ReadFrame(BinaryReader reader, int length)
		{
			using (var result = new MemoryStream())
			{
				var chunk = new byte[4096];
				// Collects up to length bytes, at most 4096 per read. For length 10000 the reads
				// ask for 4096, 4096 and 1808. If the stream ends early, the loop stops and a
				// shorter array is returned.
				while (result.Length < length)
				{
					var count = length - (int)result.Length;
					if (count > chunk.Length)
						count = chunk.Length;
					var read = reader.Read(chunk, 0, count);
					if (read == 0)
						break;
					result.Write(chunk, 0, read);
				}
				return result.ToArray();
			}
		}
		public void Write(Stream stream)
		{
			var buffer = Encode();
			lock (m_CriticalSection)
			{
				stream.Write(buffer, 0, buffer.Length);
			}
		}
		private static byte[] Encode(string command, ref TextStorageFlags outEncoding)
		{
			// The threshold counts characters, not bytes: 1024 characters stay uncompressed, while
			// 1025 set the Deflate flag.
			if (command.Length <= 1024)
				return Encoding.UTF8.GetBytes(command);
			outEncoding |= TextStorageFlags.Deflate;
			using (var rawStream = new MemoryStream())
			{
				using (var compressedStream = new DeflateStream(rawStream, CompressionMode.Compress))
				{
					using (var writer = new StreamWriter(compressedStream, Encoding.UTF8))
					{
						writer.Write(command);
					}
				}
				// The inner usings close first, so the writer and deflater flush their final block
				// into rawStream. ToArray still works on a closed MemoryStream.
				return rawStream.ToArray();
			}
		}
		private static string Decode(byte[] buffer, TextStorageFlags encoding)
		{
			if (encoding.HasFlag(TextStorageFlags.Deflate))
			{
				using (var rawStream = new MemoryStream(buffer))
				{
					using (var compressedStream = new DeflateStream(rawStream, CompressionMode.Decompress))
					{
						using (var reader = new StreamReader(compressedStream, Encoding.UTF8))
						{
							return reader.ReadToEnd();
						}
					}
				}
			}
			return Encoding.UTF8.GetString(buffer);
		}
		private byte[] Encode()
		{
			var version = TextStorageFlags.NoCompression;
			var outBuffer2 = Encode(m_Buffer, ref version);
			using (var stream = new MemoryStream())
			{
				using (var writer = new BinaryWriter(stream))
				{
					// The length written is the payload byte count, excluding the flag byte. Read
					// relies on this order: length, then flag, then payload.
					writer.Write(outBuffer2.Length);
					writer.Write((byte)version);
					writer.Write(outBuffer2);
				}
				return stream.ToArray();
			}
		}
	}
}

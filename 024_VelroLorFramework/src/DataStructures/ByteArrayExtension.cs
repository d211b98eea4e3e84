/*
 * Converts between byte arrays and strings, images and hex text: From compresses a UTF-8 string
 * into raw deflate data that ToText inflates back, while the image pair goes through PNG bytes in
 * a memory stream.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Resources;
using System.Text;
using VelroLor.Framework.Text;

namespace VelroLor.Framework.DataStructures
{
    public static class ByteArrayExtension
    {
        public static byte[] From(this string text)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (DeflateStream gzip = new DeflateStream(stream, CompressionMode.Compress))
                {
                    using (StreamWriter writer = new StreamWriter(gzip, Encoding.UTF8))
                    {
                        writer.Write(text);
                    }
                }
                // ToArray runs only after the writer and deflate stream are disposed, because that
                // is when the last compressed block is written; MemoryStream.ToArray still works
                // after the deflate stream has closed it.
                return stream.ToArray();
            }
        }

        public static string ToText(this byte[] array)
        {
            using (MemoryStream stream = new MemoryStream(array))
            {
                using (DeflateStream gzip = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    using (StreamReader reader = new StreamReader(gzip, Encoding.UTF8))
                    {
                        return reader.ReadToEnd();
                    }
                }
            }
        }

        public static byte[] From(System.Drawing.Image image)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                // The result is always PNG, whatever format the image was loaded from.
                image.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                return stream.ToArray();
            }
        }

        public static System.Drawing.Image ToImage(this byte[] array)
        {
            // The stream must stay open for the lifetime of the image, so it is not disposed here.
            MemoryStream stream = new MemoryStream(array);
            return System.Drawing.Image.FromStream(stream);
        }

        public static string ToHexString(this byte[] array)
        {
            // BitConverter.ToString gives hyphen-joined upper-case pairs, e.g. {0x01, 0xAB} gives
            // "01-AB"; the hyphen is passed to RemoveAll and "0x" is prefixed. A null array
            // returns null instead of throwing.
            return array == null ? null : "0x" + BitConverter.ToString(array).RemoveAll("-");
        }
    }
}

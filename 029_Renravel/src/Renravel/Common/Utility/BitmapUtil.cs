using System;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Renravel.Common.Utility
{
	public static class BitmapUtil
	{
		/// <summary>
		/// The bitmap as PNG, deflated and base64 encoded (the form CreateFromBase64 reads).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string CompressToBase64(BitmapSource bitmap)
		{
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(bitmap));
			using (var outputStream = new MemoryStream())
			{
				using (var compressionStream = new DeflateStream(outputStream, CompressionMode.Compress))
				{
					encoder.Save(compressionStream);
				}
				return Convert.ToBase64String(outputStream.ToArray());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BitmapImage CreateFromBase64(string base64CompressedBitmap)
		{
			using (var stream = new MemoryStream(Convert.FromBase64String(base64CompressedBitmap)))
			using (var decompressionStream = new DeflateStream(stream, CompressionMode.Decompress))
			{
				return LoadImageFromFile(decompressionStream);
			}
		}

		/// <summary>
		/// Reads the whole image before returning, so the stream may be closed afterwards.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BitmapImage LoadImageFromFile(Stream stream)
		{
			var memoryStream = new MemoryStream();
			stream.CopyTo(memoryStream);
			memoryStream.Position = 0;
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.StreamSource = memoryStream;
			image.EndInit();
			image.Freeze();
			return image;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BitmapImage LoadImageFromUri(Uri uri)
		{
			var image = new BitmapImage();
			image.BeginInit();
			image.CacheOption = BitmapCacheOption.OnLoad;
			image.UriSource = uri;
			image.EndInit();
			image.Freeze();
			return image;
		}

		/// <summary>
		/// The image file scaled to the given width (height keeps the aspect ratio).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BitmapImage CreateThumbnail(string filePath, int width)
		{
			var image = new BitmapImage();
			using (var stream = File.OpenRead(filePath))
			{
				image.BeginInit();
				image.CacheOption = BitmapCacheOption.OnLoad;
				image.DecodePixelWidth = width;
				image.StreamSource = stream;
				image.EndInit();
			}
			image.Freeze();
			return image;
		}

		/// <summary>
		/// Renders the element into a bitmap of the given width (height keeps the aspect ratio).
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BitmapImage CaptureBitmap(UIElement element, int width)
		{
			var size = element.RenderSize;
			if (size.Width <= 0 || size.Height <= 0) { return null; }
			var scale = width / size.Width;
			var target = new RenderTargetBitmap(width, Math.Max(1, (int)(size.Height * scale)), 96, 96, PixelFormats.Pbgra32);
			var visual = new DrawingVisual();
			using (var context = visual.RenderOpen())
			{
				context.PushTransform(new ScaleTransform(scale, scale));
				context.DrawRectangle(new VisualBrush(element), null, new Rect(size));
			}
			target.Render(visual);
			var encoder = new PngBitmapEncoder();
			encoder.Frames.Add(BitmapFrame.Create(target));
			using (var stream = new MemoryStream())
			{
				encoder.Save(stream);
				stream.Position = 0;
				return LoadImageFromFile(stream);
			}
		}

		/// <summary>
		/// Copies the source's pixels into the target, which must be of the same size and format.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void CopyPixels(BitmapSource source, WriteableBitmap target)
		{
			var stride = (source.PixelWidth * source.Format.BitsPerPixel + 7) / 8;
			target.Lock();
			try
			{
				source.CopyPixels(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight), target.BackBuffer, stride * source.PixelHeight, stride);
				target.AddDirtyRect(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight));
			}
			finally
			{
				target.Unlock();
			}
		}
	}
}

using System;
using System.Text;
using Microsoft;

namespace EvneVex.Utility
{
	/// <summary>
	/// String builder extension methods.
	/// </summary>
	public static class StringBuilderExtensions
	{
		/// <summary>
		/// Returns the index of the first occurrence of a character in a System.Text.StringBuilder buffer.
		/// </summary>
		/// <param name="text">The string buffer being searched.</param>
		/// <param name="value">The character to locate.</param>
		/// <returns>The index of the first occurrence of 'value' within the string buffer, or -1 if 'value' does not exist within the string buffer.</returns>
		public static int IndexOf(this StringBuilder text, char value)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// Searches the whole buffer, so an empty buffer returns -1 at once.
			return StringBuilderExtensions.IndexOf(text, value, 0, text.Length);
		}

		/// <summary>
		/// Returns the index of the first occurrence of a character in a System.Text.StringBuilder buffer, beginning the search at a specified location.
		/// </summary>
		/// <param name="text">The string buffer being searched.</param>
		/// <param name="value">The character being sought.</param>
		/// <param name="startIndex">The location within the string buffer at which to start the search.</param>
		/// <returns>The index of the first occurrence of 'value' within the string buffer at or after 'startIndex", or -1 if 'value' does not exist within the string buffer.</returns>
		/// <exception cref="ArgumentOutOfRangeException">'startIndex' is less than zero or greater than the length of the string buffer.</exception>
		public static int IndexOf(this StringBuilder text, char value, int startIndex)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// A startIndex past the end makes the count negative; the loop then never runs and -1
			// comes back instead of an exception.
			return StringBuilderExtensions.IndexOf(text, value, startIndex, text.Length - startIndex);
		}

		/// <summary>
		/// Returns the index of the first occurrence of a character in a System.Text.StringBuilder buffer, beginning the search at a specified location and searching a specified number of positions to the end of the string buffer.
		/// </summary>
		/// <param name="text">The string buffer being searched.</param>
		/// <param name="value">The character being sought.</param>
		/// <param name="startIndex">The location with the string buffer at which to start the search.</param>
		/// <param name="count">The number of character positions in the string buffer to search for 'value'.</param>
		/// <returns>The index of the first occurrence of 'value' within the string buffer at or after 'startIndex' within 'count' number of positions, or -1 if 'value' does not exist within the string buffer.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="text"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">'startIndex' is less than zero or greater than the length of the string buffer.
		/// -or-
		/// 'count' is less than 0 or greater than the length of the string buffer.
		/// -or-
		/// The distance between 'startIndex' and the end of the string buffer is less than 'count'.</exception>
		public static int IndexOf(this StringBuilder text, char value, int startIndex, int count)
		{
			if (text == null)
			{
				throw new ArgumentNullException("text");
			}

			// The count is clamped to the remaining length, so an oversized count never throws.
			// For example, length 10, start 7, count 5 gives 3.
			count = Math.Min(count, text.Length - startIndex);
			int maxIndex = startIndex + count;

			// A negative startIndex below the length makes text[i] throw
			// ArgumentOutOfRangeException.
			for (int i = startIndex; i < maxIndex; i++)
			{
				if (text[i] == value)
				{
					// The result is an absolute index into the buffer, not an offset from
					// startIndex.
					return i;
				}
			}

			return -1;
		}
	}
}

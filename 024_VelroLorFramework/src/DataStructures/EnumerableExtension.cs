/*
 * Adds IsEmpty, true when the sequence has no element; a null source throws.
 */
using System.Collections.Generic;
using System.Linq;

namespace VelroLor.Framework.DataStructures
{
	public static class EnumerableExtension
	{
		public static bool IsEmpty<T>(this IEnumerable<T> source) => !source.Any();
	}
}

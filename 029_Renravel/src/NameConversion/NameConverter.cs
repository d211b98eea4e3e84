/*
 * Converts a name to upper camel case with NJsonSchema's ConversionUtilities after passing it
 * through RemoveAll for underscores and then dots.
 */
using System;
using System.Runtime.CompilerServices;
using NJsonSchema;

namespace NameConversion
{
	internal static class NameConverter
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static String ToUpperCamelCaseName(String name)
		{
			name = StringExtensions.RemoveAll(name, "_");
			name = StringExtensions.RemoveAll(name, ".");

			return ConversionUtilities.ConvertToUpperCamelCase(name, false);
		}
	}
}

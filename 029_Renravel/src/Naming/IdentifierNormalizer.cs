/*
 * Converts an identifier to upper camel case by first stripping its underscores and dots, then
 * handing the result to NJsonSchema's converter.
 */
using System;

namespace Naming
{
    internal static class IdentifierNormalizer
    {
        internal static string NormalizeToPascalCase(string name)
        {
            // Remove all underscores and dots.
            name = name.RemoveAll("_");
            name = name.RemoveAll(".");
            return NJsonSchema.ConversionUtilities.ConvertToUpperCamelCase(name, false);
        }
    }
}

/*
 * Enum helpers: one maps a value to its non-empty Description attribute text, falling back to its
 * name. The other lists every defined value whose flags are set in an input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EvneVex.Utility
{
    public static class EnumExtensions
    {
        public static string ToDisplayName(this Enum value)
        {
            if (value != null)
            {
                var type = value.GetType();
                // A combined flags value or an undefined number has no matching field, so it gets
                // an empty string.
                var field = type.GetField(value.ToString());
                if (field != null)
                {
                    var attribute = field.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>()
                        .FirstOrDefault(a => !string.IsNullOrEmpty(a.Description));
                    return attribute == null ? value.ToString() : attribute.Description;
                }
            }

            return string.Empty;
        }

        public static IEnumerable<Enum> GetFlags(this Enum input)
        {
            var enumType = input.GetType();
            foreach (Enum value in Enum.GetValues(enumType))
            {
                // HasFlag is true for a zero-valued member with any input, so such a member is
                // always yielded.
                if (input.HasFlag(value))
                {
                    yield return value;
                }
            }
        }
    }
}

/*
 * Displays a value by its member's Description attribute text, else by its ToString, else as an
 * empty string for null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(object), typeof(string))]
    public class EnumToDisplayNameConverter : ValueConverter<object, string>
    {
        public override string Convert(object value, object parameter, System.Globalization.CultureInfo culture)
        {
            // A combined flags value such as "A, B" names no single field, so GetField finds
            // nothing and ToString is used.
            return value?.GetType().GetField(value?.ToString())
                        ?.GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>()
                        .FirstOrDefault(a => !string.IsNullOrEmpty(a.Description))
                        ?.Description
                        ?? value?.ToString()
                        ?? string.Empty;
        }
    }
}

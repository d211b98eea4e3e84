/*
 * Yields true only for a string with at least one character; null and the empty string give false,
 * while whitespace gives true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class IsNotNullOrEmptyConverter : ValueConverter<string, bool>
    {
        public override bool Convert(string value, object parameter, System.Globalization.CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value);
        }
    }
}

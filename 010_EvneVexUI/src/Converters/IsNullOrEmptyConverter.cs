/*
 * Yields true for a null or empty string; a string of spaces is not empty and gives false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvneVex.UI.Converters
{
    [ValueConversion(typeof(string), typeof(bool))]
    public class IsNullOrEmptyConverter : ValueConverter<string, bool>
    {
        public override bool Convert(string value, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.IsNullOrEmpty(value);
        }
    }
}
